using UnityEngine;

/*
 Base of every weapon object (fired and dropped): who owns it, its level, and its network view.
 A powerup made here by the owner's car is local; one made by an RPC from the owner's machine is remote,
 and only the local one decides hits and destroys it for everyone.
 */
public abstract class PowerupBase : MonoBehaviour
{
	private GameObject _owner;
	private int _level;
	private bool _isRemote;

	public GameObject owner
	{
		get
		{
			return _owner;
		}
		set
		{
			_owner = value;
		}
	}

	public int level
	{
		get
		{
			return _level;
		}
		set
		{
			_level = value;
		}
	}

	public void SetOwner(GameObject newOwner)
	{
		owner = newOwner;
	}

	public bool isRemote
	{
		get
		{
			return _isRemote;
		}
	}

	public virtual PowerUpType GetPowerUpType()
	{
		return PowerUpType.OOB_POWERUPTYPE_NONE;
	}

	protected virtual void Awake()
	{
		_isRemote = false;
	}

	// a player joined late: the local owner shows him this powerup
	protected virtual void SpawnRemotely(CarSim ownerCarSim, NetworkPlayer remotePlayer)
	{
	}

	protected virtual void OnRaceCleanup()
	{
	}

	protected void RemoteRacerJoinedLate(object racerObj)
	{
		Racer racer = racerObj as Racer;
		if (racer == null || isRemote || !ShouldSync() || owner == null)
		{
			return;
		}

		CarSim ownerCarSim = owner.GetComponent<CarSim>();
		if (ownerCarSim && racer.networkView)
		{
			SpawnRemotely(ownerCarSim, racer.networkView.owner);
		}
	}

	public void InitNetworkView(NetworkViewID viewID, Component observed, NetworkStateSynchronization stateSynchronization)
	{
		NetworkView view = gameObject.GetComponent<NetworkView>();
		if (view == null)
		{
			view = gameObject.AddComponent<NetworkView>();
		}
		view.viewID = viewID;
		view.observed = observed;
		view.stateSynchronization = stateSynchronization;

		_isRemote = !viewID.isMine;
	}

	public bool FinishNetworkViewMigration(NetworkViewID oldViewID, NetworkViewID newViewID)
	{
		if (networkView == null || networkView.viewID != oldViewID)
		{
			return false;
		}

		networkView.viewID = newViewID;
		_isRemote = !newViewID.isMine;
		return true;
	}

	public NetworkViewID GetNetworkViewID()
	{
		if (networkView != null)
		{
			return networkView.viewID;
		}
		return NetworkViewID.unassigned;
	}

	protected bool ShouldSync()
	{
		return NetworkManager.IsConnected() && networkView && networkView.viewID != NetworkViewID.unassigned;
	}

	public void SyncedDestroy()
	{
		if (ShouldSync() && isRemote == false)
		{
			networkView.RPC("DestroyPowerup", RPCMode.Others);
		}
		DestroyPowerup();
	}

	[RPC]
	protected void DestroyPowerup()
	{
		Destroy(gameObject);
	}

	// the owner hit a car with this powerup: count it for the owner's goals and score bonus
	protected void UpdatePowerUpHit(CarSim hitCarSim, PowerUpType powerUpType, bool isDrop)
	{
		if (owner == null || hitCarSim == null)
		{
			return;
		}

		CarSim ownerCarSim = owner.GetComponent<CarSim>();
		if (ownerCarSim == null || ownerCarSim == hitCarSim)
		{
			return;
		}

		RacerPlayer attacker = ownerCarSim.Racer as RacerPlayer;
		if (attacker)
		{
			attacker.IncreasePowerupHit(attacker.Name, hitCarSim.Racer.Name, powerUpType, isDrop, true, level);
		}
	}
}
