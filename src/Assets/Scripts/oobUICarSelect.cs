/*
 * Keeps the garage's lineup of selectable cars in step with the player profile's vehicle upgrades
 * and lets the player pick one by clicking it. UpdateCarListFromProfileData runs at Start and
 * again when vehicle data changes. It sizes the slot list to the number of vehicle upgrades,
 * builds or reconfigures cars from the player's saved configs, then fills any still-empty slot
 * with default paint from the static tables, indexed by car id. Each frame Update strips unwanted
 * components from newly flagged cars, marks spawned cars as loaded, and, while isActive, handles
 * mouse picking.
 */
using UnityEngine;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;

public class garsavelUICarSelect : MonoBehaviour {

	/// <summary>
	/// Turns click picking on in Update; setCar turns it off again, and NonSerialized keeps Unity
	/// from saving it.
	/// </summary>
	[NonSerialized]
	public bool isActive;

	private PlayerProfileData playerProfileData;

	/// <summary>
	/// One slot per vehicle upgrade, indexed by upgrade or config id; Awake creates it so the other
	/// methods can use it from the first frame.
	/// </summary>
	private List<VehicleStruct> vehicles;

	/// <summary>
	/// Default paint tables, all eight entries long and indexed by car id, are read only for
	/// vehicle upgrades without a saved config and only for ids below 8.
	/// </summary>
	public static readonly int[] vehicleColors = {
		105985,
		105218,
		106244,
		104960,
		106759,
		106759,
		106759,
		105732
	} ;

	public static readonly int[] vehicleColorSecondary = {
		105728,
		105728,
		105728,
		105728,
		105728,
		105728,
		105728,
		105728
	} ;

	public static readonly int[] vehicleColorStripes = {
		106754,
		106503,
		106752,
		106759,
		106758,
		106763,
		105988,
		106752
	} ;

	public static readonly int[] vehicleColorDecals = {
		104960,
		105476,
		105220,
		104964,
		104963,
		106758,
		0,
		105734
	} ;

	public static readonly int[] vehicleColorStripeIndex = {
		0x01ae04,	// 110084
		0x01ae00,	// 110080
		0x01ae03,	// 110083
		0x01ae03,	// 110083
		0x01ae00,	// 110080
		0x000000,	// 0
		0x01ae00,	// 110080
		0x01ae00	// 110080
	} ;

	public static readonly int[] vehicleColorDecalIndex = {
		0x01c200,	// 115200
		0x01c207,	// 115207
		0x01c200,	// 115200
		0x01c200,	// 115200
		0x01c200,	// 115200
		0x01c202,	// 115202
		0x01c200,	// 115200
		0x01c205	// 115205
	} ;

	public static readonly int[] vehiclePaintFinishes = {
		4,
		4,
		3,
		3,
		1,
		0,
		1,
		3
	} ;

	/// <summary>
	/// Zero when the slot list is missing; otherwise the count of vehicle upgrades seen at the last
	/// rebuild.
	/// </summary>
	public int NumVehicles {
		get { return vehicles!=null ? vehicles.Count : 0; }
	}

	public Vector3 GetVehiclePosition( int vehicleIndex ) {
		return vehicles!=null && vehicleIndex < vehicles.Count ? vehicles[vehicleIndex].position : Vector3.zero;
	}

	public Quaternion GetVehicleRotation( int vehicleIndex ) {
		return vehicles!=null && vehicleIndex < vehicles.Count ? vehicles[vehicleIndex].rotation : Quaternion.identity ;
	}

	/// <summary>
	/// Returns null until the slot holds both its holder object and a spawned Vehicle object, so
	/// callers can poll while a car is still loading.
	/// </summary>
	public GameObject GetCar( int vehicleIndex ) {
		GameObject obj = null;
		if ( vehicles!=null && vehicleIndex >= 0 && vehicleIndex < vehicles.Count ) {
			if ( vehicles[vehicleIndex].gameObject != null && vehicles[vehicleIndex].vehicle != null && vehicles[vehicleIndex].vehicle.Vehicle != null ) {
				obj = vehicles[vehicleIndex].vehicle.Vehicle ;
			}
		}
		return obj ;
	}

	public VehicleInstance GetVehicleInstance( int vehicleIndex ) {
		if ( vehicles!=null && vehicleIndex >= 0 && vehicleIndex < vehicles.Count ) {
			return vehicles[vehicleIndex].vehicle ;
		}
		return null;
	}

	/// <summary>
	/// Sets an absolute yaw and not a relative one, replacing the whole local rotation, so amount
	/// 90 faces the car 90 degrees with zero pitch and roll; slots not yet marked loaded by Update
	/// are ignored.
	/// </summary>
	public void RotateCar( int vehicleIndex, float amount ) {

		if ( vehicles!=null && vehicleIndex >= 0 && vehicleIndex < vehicles.Count && vehicles[vehicleIndex].isLoaded ) {
			vehicles[vehicleIndex].vehicle.Vehicle.transform.localEulerAngles = new Vector3(0,amount,0) ;
		}
	}

	public void ResetCarRotation( int vehicleIndex ) {
		RotateCar( vehicleIndex, 0 );
	}

	public void ResetCarRotations() {
		if ( vehicles!=null ) {
			for ( int i=0;i<vehicles.Count;i++ ) {
				RotateCar( i, 0 );
			}
		}
	}

	/// <summary>
	/// Called every frame; a slot is stripped only while its justLoaded flag is set, and clearing
	/// the flag afterwards keeps the work from repeating.
	/// </summary>
	public void StripUnwantedComponents() {
		if (vehicles != null) {
			for (int i = 0; i < vehicles.Count; i++) {
				if (vehicles[i].gameObject != null && vehicles[i].vehicle != null && vehicles[i].vehicle.Vehicle != null) {
					if (vehicles[i].justLoaded) {
						StripUnwantedComponents ( vehicles[i].vehicle.Vehicle ) ;
						vehicles[i].justLoaded = false ;
					}
				}
			}
		}
	}

	/// <summary>
	/// Only the first matching component found in go or its children is removed for each type.
	/// </summary>
	void StripUnwantedComponents( GameObject go ) {
		if (go == null) {
			return ;
		}

		VehicleSeparation vs = go.GetComponentInChildren (typeof(VehicleSeparation)) as VehicleSeparation ;
		if (vs != null) {
			GameObject.DestroyImmediate ( vs ) ;
		}

		// Garage cars don't show decals.
		Projector proj = go.GetComponentInChildren (typeof(Projector)) as Projector ;
		if (proj != null) {
			GameObject.DestroyImmediate ( proj ) ;
		}

	}

	void Awake() {

		vehicles = new List<VehicleStruct>();
	}

	void Start() {

		// The garage needs to react to the player profile object populating with its data.

		GameObject go = GameObject.Find ("PlayerProfileData");
		playerProfileData = go.GetComponent<PlayerProfileData>();
		DebugAssert.Assert (playerProfileData, "Player profile data was not found!");

		UpdateCarListFromProfileData();
	}

	/// <summary>
	/// Only changes that flag vehicle data trigger a rebuild of the lineup.
	/// </summary>
	public 	void onPlayerDataChanged( OnPlayerDataChangedParams dataChangedParam ) {
		if (dataChangedParam.vehicleDataChanged) {
			UpdateCarListFromProfileData();
		}

	}

	public void UpdateCarListFromProfileData() {

		GameObject go ;
		
		go = GameObject.Find ("PlayerProfileData");
		playerProfileData = go.GetComponent<PlayerProfileData>();

		// Leaves the lineup untouched until the profile is ready; a later data-changed callback
		// builds it then.
		if (playerProfileData == null || !playerProfileData.isDataReady) {
			return;
		}

		
		List<Upgrade> vehicleList = playerProfileData.GetUpgradesByType (eUpgradeType.VEHICLE);

		int numCars = vehicleList.Count;
		
		// With an unchanged count the existing slots and their cars are kept and only reconfigured
		// below.
		if (numCars != vehicles.Count) {
			
			vehicles.Clear();
			
			for (int i=0; i<numCars; i++) {
				VehicleStruct vs = new VehicleStruct ();
				vs.gameObject = null;
				vs.vehicle = null;
				vs.isLoaded = false;
				vs.justLoaded = false;
				// Slots line up along local Z, 20 units apart: slot 0 at z=20, slot 2 at z=60.
				vs.position = new Vector3( 0, 0, 20.0f * (i + 1)) ;
				vs.rotation = Quaternion.identity;

				vehicles.Add(vs);
			}
		}

		// First pass: the player's saved configs, which take priority because the second pass only
		// fills slots left empty.
		List<CarConfig> carConfigList = playerProfileData.GetPlayerVehicles() ;
		
		GameObject holder = GameObject.Find("oobUIVehicles") ;
		if (carConfigList != null) {

			foreach (CarConfig config in carConfigList) {
				int carListIndex = config.id;
				
				if (carListIndex < 0.0f || carListIndex >= numCars) {
					continue;
				}
				
				VehicleStruct vs = vehicles[carListIndex];
				if (vs.vehicle == null) {
					
					GameObject carGo = new GameObject("GarageVehicle") ;
					// Garage cars are created disabled and frozen and marked for destroy-on-load,
					// so they act only as display models.
					VehicleInstance vehicle = RacerManager.CreateVehInstance(carGo, config, false);
					vehicle.startDisabled = true;
					vehicle.startFrozen = true;
					vehicle.destroyOnLoad = true;
					vehicle.garageCar = true;

					vs.gameObject = carGo;
					vs.vehicle = vehicle;
					vs.isLoaded = false;
				} else {
					vs.vehicle.setConfig( config );
				}

				// Re-parenting and placing on every pass snaps a reconfigured car back to its slot
				// position and rotation.
				vs.vehicle.transform.parent = holder.transform ;
				vs.vehicle.transform.localPosition = vs.position ;
				vs.vehicle.transform.localRotation = vs.rotation ;
				vs.vehicle.name = config.VehicleType ;
			}
		}
		
		// Second pass: vehicle upgrades with no saved config get a generated config with default
		// paint.
		foreach (Upgrade thisUpgrade in vehicleList) {
			int carListIndex = thisUpgrade.id;
			if (carListIndex >= 0 && carListIndex < numCars && vehicles[carListIndex].vehicle == null) {
				
				GameObject carGo = new GameObject("GarageVehicle") ;

				CarConfig config = new CarConfig();
				config.id = thisUpgrade.id;
				config.VehicleType = thisUpgrade.assetName;
				
				int id = config.id ;
				
				// Fallback paint for ids of 8 or more, which the tables do not cover.
				int col = 106755 ;
				int scoll = 105984 ;
				int stripes = 106763 ;
				int decals = 106763 ;
				int stripescoll = 0 ;
				int decalscoll = 0 ;
				int painttype = 0 ;
				
				if (id < 8) {	// currently there are 8 cars available. this would need to be made more scalable if it was expected that more would be available.
					col = garsavelUICarSelect.vehicleColors[id] ;
					scoll = garsavelUICarSelect.vehicleColorSecondary[id] ;
					stripes = garsavelUICarSelect.vehicleColorStripes[id] ;
					decals = garsavelUICarSelect.vehicleColorDecals[id] ;
					stripescoll = garsavelUICarSelect.vehicleColorStripeIndex[id] ;
					decalscoll = garsavelUICarSelect.vehicleColorDecalIndex[id] ;
					painttype = garsavelUICarSelect.vehiclePaintFinishes[id] ;
				}
				
				config.PaintColorPrimary = col ;
				config.PaintColorSecondary = scoll ;
				config.StripeColor = stripes ;
				config.DecalColor = decals ;
				config.StripeIndex = stripescoll ;
				config.DecalIndex = decalscoll ;
				config.PaintFinishIndex = painttype ;
				
				VehicleStruct vs = vehicles[carListIndex];
				if (vs.vehicle == null) {
					VehicleInstance vehicle = RacerManager.CreateVehInstance(carGo, config, false);

					vehicle.startDisabled = true;
					vehicle.startFrozen = true;
					vehicle.destroyOnLoad = true;
					vehicle.garageCar = true;

					vs.gameObject = carGo;
					vs.vehicle = vehicle;
					vs.isLoaded = false;
					
					vs.vehicle.transform.parent = holder.transform ;
					vs.vehicle.transform.localPosition = vs.position ;
					vs.vehicle.transform.localRotation = vs.rotation ;
					vs.vehicle.name = config.VehicleType ;
				} else {
					vs.vehicle.setConfig(config);
				}
				
			}
		}
			
	}
	
	void highlightCar(GameObject car, bool enable) {
	}

	/// <summary>
	/// Stripping runs before picking so a newly flagged car is cleaned up the same frame.
	/// </summary>
	void Update () {
		StripUnwantedComponents() ;
		
		if (isActive) {
			
			foreach (VehicleStruct vs in vehicles) {
				
				VehicleInstance vehicle = vs.vehicle ;
				GameObject go = vehicle != null ? vehicle.Vehicle : null ;
				if (go) {
					
					Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition ) ;
					RaycastHit hit ;
					
					// Tests only this car's own collider, up to 100 units: a click selects the
					// car, hovering highlights it and anything else clears the highlight.
					if (go.GetComponent<Collider>().Raycast( ray, out hit, 100.0f ) ) {
						if ( Input.GetMouseButtonDown(0) ) {
							setCar( vehicle.GetCarConfig() ) ;
							highlightCar( go, false ) ;
						} else {
							highlightCar( go, true );
						}
					} else {
						highlightCar(go, false);
					}
				}
			}
		}
		
		// A slot counts as loaded once its instance has spawned its Vehicle object; from then on
		// RotateCar affects it.
		for ( int i=0; i<vehicles.Count; i++ ) {
			if (!vehicles[i].isLoaded && vehicles[i].vehicle!=null && vehicles[i].vehicle.Vehicle) {
				vehicles[i].isLoaded = true;
			}
		}
		
	} // end Update
	
	/// <summary>
	/// Sends the id of the first upgrade whose asset name matches the chosen car, then returns
	/// control to the garage buttons and stops picking.
	/// </summary>
	private void setCar( CarConfig config ) {
		
		List<Upgrade> upgradeList = playerProfileData.GetUpgradesByAssetName( config.VehicleType ) ;
		if (upgradeList != null) {
			playerProfileData.SendCurrentVehicleChangeToServer( upgradeList[0].id ) ;
		}
		
		oobUIGarage.Instance.ShowGarageButtons();
		isActive = false;

	} // end setCar

	public string GetVehicleName(int vehicleIndex) {

		if (playerProfileData) {
			// The index goes to the profile as is, with no check against the slot list.
			Upgrade upgrade = playerProfileData.GetUpgrade(vehicleIndex );
			return upgrade.name;
		}
		return null;
	}

	public string GetVehicleAssetName(int vehicleIndex) {

		if (playerProfileData) {
			Upgrade upgrade = playerProfileData.GetUpgrade(vehicleIndex );
			return upgrade.assetName;
		}
		return null;
	}

	/// <summary>
	/// Zero for an index past the lineup or an empty slot; otherwise the car config's own
	/// performance-upgrade percentage.
	/// </summary>
	public int GetUpgradePrercentage( int vehicleIndex ) {
		if (vehicleIndex >= vehicles.Count || vehicles[vehicleIndex].vehicle == null) {
			return 0;
		}
		CarConfig config = vehicles[vehicleIndex].vehicle.GetCarConfig();

		return config.GetPerformanceUpgradePercentage();
	}

	/// <summary>
	/// A car counts as owned only if its slot has an instance and the profile's unlocked upgrades
	/// contain this index.
	/// </summary>
	public bool IsCarOwned( int vehicleIndex ) {
		if (vehicleIndex >= vehicles.Count || vehicles[vehicleIndex].vehicle == null) {
			return false;
		}
		if (playerProfileData) {
			UnlockedUpgrade unlocked = playerProfileData.FindInUnlockedUpgrades( vehicleIndex );
			if (unlocked != null) {
				return true;
			}
		}
		return false;
	}
}
