/*
 * Per-racer race state kept as a value type, so copies do not share changes and a modified copy
 * must be stored back to take effect. The constructor zeroes every field, applies the race
 * defaults through ResetRaceData, then fills the cached name and network id from the racer; later
 * assignments to the racer property refresh that cache.
 */
using UnityEngine;

public struct RaceStruct
{
	public GameObject racerGameObject;
	
	public Racer racer
	{
		get
		{
			return _racer;
		}
		set
		{
			// Writing _racer directly would skip this refresh and leave racerName and
			// racerNetworkId stale.
			_racer = value;
			updateCachedRacerInfo();
		}
	}
	
	private Racer _racer;
	public GameObject propVehicle;
	
	public float countdownTimer;
	public float finishTime;
	public float lapStartTime;
	public float fastestLap;
	public int lapCounter;
	public int position;
	public int startGridPosition;
	public GameObject currentCheckpointNode;
	public int currentCheckpoint;
	public bool hitCheckpoint; // In message between car and checkpoint
	public bool finalCheckpoint;
	public bool finished;
	
	public bool initialized;
	public string racerName;
	public Racer.NetworkId racerNetworkId;
	public VehicleInstance vehicleInstance;
	public CarSim carSim;
	
	
	public RaceStruct(Racer r)
	{
		// Zeroing the whole struct first lets the constructor call methods on this before it has
		// assigned every field itself.
		this = new RaceStruct();
		_racer = r;
		propVehicle = null;
		vehicleInstance = null;
		carSim = null;
		InitRaceData(ref this);
		
		initialized = false;
		racerName = string.Empty;
		racerNetworkId = null;
		racerGameObject = null;
		
		// Overwrites the empty name and null id set just above whenever r is not null.
		updateCachedRacerInfo();
	}
	
	static void InitRaceData(ref RaceStruct rs)
	{
		rs.ResetRaceData();
	}
	
	public void ResetRaceData()
	{
		countdownTimer = 0;
		finishTime = 0;
		lapStartTime = 0;
		fastestLap = 0;
		lapCounter = 0;
		position = 1;
		startGridPosition = -1; // not necessary to initialize to positive number
		currentCheckpointNode = null;
		currentCheckpoint = 0;
		hitCheckpoint = false;
		finalCheckpoint = false;
		finished = false;
	}
	
	public void updateCachedRacerInfo()
	{
		if (_racer != null)
		{
			racerName = _racer.Name;
			racerNetworkId = _racer.networkId;
		}
		else
		{
			racerName = string.Empty;
			racerNetworkId = null;
		}
	}
	
	
}
