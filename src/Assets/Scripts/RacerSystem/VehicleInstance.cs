/*
 * Wraps one spawned vehicle object. setConfig loads the prefab named by the config's VehicleType
 * as a child of this object, reloading only when that type changes, and repaints it. The racer,
 * the network view id and the garage flag are stored here and reapplied to every newly loaded
 * vehicle, so they can be set before or after the load. The show, hide and placement calls act on
 * the loaded vehicle and do nothing when none is loaded.
 */
using UnityEngine;

// The vehicle a racer drives: made from the vehicle prefab named by the CarConfig's VehicleType,
// painted from the config, and holding the racer's current power-up and damage.
public class VehicleInstance : MonoBehaviour
{
	public PowerUpType currentPowerUp = PowerUpType.OOB_POWERUPTYPE_NONE;
	public int nPowerUpLevel = 0;
	public int nDebugPowerUpLevel = 0;
	public VehicleDamage damage;

	public bool destroyOnLoad = true;
	public bool dontLoadHighLod = false;
	public bool startDisabled = false;
	public bool startFrozen = false;
	public bool garageCar = false;

	public VehicleCameraBase m_cameraTunings = null;
	public VehicleNameTag m_nameTag = null;

	private GameObject m_vehicle = null;
	private CarConfig m_carConfig = null;
	private Racer m_racer = null;
	private bool m_isHidden = false;
	private NetworkViewID m_vehicleViewID = NetworkViewID.unassigned;

	public GameObject Vehicle
	{
		get { return m_vehicle; }
	}

	public bool isHidden
	{
		get { return m_isHidden; }
	}

	public NetworkViewID VehicleViewID
	{
		get { return m_vehicleViewID; }
	}

	public CarConfig GetCarConfig()
	{
		return m_carConfig;
	}

	public void setConfig(CarConfig config)
	{
		if (config == null)
		{
			return;
		}

		// Example: a config with the same VehicleType but new colors skips the reload and only
		// repaints; a null config is ignored entirely.
		if (m_vehicle == null || m_carConfig == null || m_carConfig.VehicleType != config.VehicleType)
		{
			LoadVehicle(config.VehicleType);
		}
		// The config is stored even when the load failed, so GetCarConfig can be non-null while
		// Vehicle is null.
		m_carConfig = config;

		if (m_vehicle)
		{
			CarLighting lighting = m_vehicle.GetComponentInChildren<CarLighting>();
			if (lighting)
			{
				lighting.SetCarColorsFromConfig(config, true);
			}
		}
	}

	private void LoadVehicle(string vehicleType)
	{
		// The old vehicle is destroyed first; if the prefab is missing, the error is logged and
		// Vehicle stays null.
		if (m_vehicle)
		{
			Destroy(m_vehicle);
			m_vehicle = null;
		}

		GameObject prefab = string.IsNullOrEmpty(vehicleType) ? null : SystemAssets.Load(vehicleType) as GameObject;
		if (prefab == null)
		{
			Debug.LogError("VehicleInstance: could not load vehicle " + vehicleType);
			return;
		}

		m_vehicle = Instantiate(prefab, transform.position, transform.rotation) as GameObject;
		m_vehicle.name = vehicleType;
		m_vehicle.transform.parent = transform;

		m_cameraTunings = m_vehicle.GetComponentInChildren<VehicleCameraBase>();
		m_nameTag = m_vehicle.GetComponentInChildren<VehicleNameTag>();

		if (startFrozen && m_vehicle.rigidbody)
		{
			m_vehicle.rigidbody.isKinematic = true;
		}

		CarSim carSim = m_vehicle.GetComponent<CarSim>();
		if (carSim)
		{
			carSim.SetVehicle(m_vehicle);
			if (startDisabled || garageCar)
			{
				carSim.enabled = false;
			}
			if (m_racer)
			{
				carSim.Racer = m_racer;
			}
		}

		// A view id set before this load is copied onto the new vehicle's NetworkView.
		if (m_vehicleViewID != NetworkViewID.unassigned)
		{
			setVehicleNetworkViewID(m_vehicleViewID);
		}
		SetLightingGarageCar();
	}

	// The garage marks its cars after loading them, before the car's lighting starts and reads the mark.
	private void Start()
	{
		SetLightingGarageCar();
	}

	private void SetLightingGarageCar()
	{
		CarLighting lighting = m_vehicle ? m_vehicle.GetComponentInChildren<CarLighting>() : null;
		if (lighting)
		{
			lighting.m_garageCar = garageCar;
		}
	}

	public void setRacer(Racer racer)
	{
		m_racer = racer;
		// Links both ways: the racer points back to this instance, and an already loaded CarSim
		// gets the racer now, while a later load gets it in LoadVehicle.
		racer.VehicleInstance = this;
		if (m_vehicle)
		{
			CarSim carSim = m_vehicle.GetComponent<CarSim>();
			if (carSim)
			{
				carSim.Racer = racer;
			}
		}
	}

	public void setVehicleNetworkViewID(NetworkViewID viewID)
	{
		m_vehicleViewID = viewID;
		if (m_vehicle && m_vehicle.networkView)
		{
			m_vehicle.networkView.viewID = viewID;
		}
	}

	public void ShowVehicle()
	{
		m_isHidden = false;
		if (m_vehicle)
		{
			m_vehicle.SetActive(true);
		}
	}

	public void HideVehicle()
	{
		m_isHidden = true;
		if (m_vehicle)
		{
			m_vehicle.SetActive(false);
		}
	}

	public void SetVehiclePositionAndRotation(Vector3 position, Quaternion rotation)
	{
		if (m_vehicle)
		{
			m_vehicle.transform.position = position;
			m_vehicle.transform.rotation = rotation;
			if (m_vehicle.rigidbody)
			{
				// Velocities are zeroed so the car does not keep its old motion after being
				// placed.
				m_vehicle.rigidbody.velocity = Vector3.zero;
				m_vehicle.rigidbody.angularVelocity = Vector3.zero;
			}
		}
	}
}
