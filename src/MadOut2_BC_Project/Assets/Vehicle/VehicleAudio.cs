using UnityEngine;

public class VehicleAudio : MonoBehaviour {
	
	private VehicleAudioEngine engine;
	private VehicleAudioSkid skid;
	private VehicleAudioImpact impactAudio;
	
	// Variables used to control audio, set by other scripts, or in the inspector
	public float rpm;
	public float throttle;
	public float normalizedSkid;
	public GameObject impactAudioPrefab;
	public bool airborne;
	public bool useLightweightAudio;
	
	void Awake()
	{
		engine = gameObject.GetComponent<VehicleAudioEngine>();
		skid = gameObject.GetComponent<VehicleAudioSkid>();
		
		// If no impact audio prefab, try to load it from resources
		if(impactAudioPrefab == null) {
			impactAudioPrefab = SystemAssets.Load("Audio/VehicleAudioImpact") as GameObject;
		}
		
		// Instantiate the impact audio prefab, and get the impact audio script instance
		if(impactAudioPrefab != null) {
			GameObject impactAudioGameObject = Instantiate(impactAudioPrefab, transform.position, transform.rotation) as GameObject;
			impactAudioGameObject.transform.parent = transform;
			
			impactAudio = impactAudioGameObject.GetComponent<VehicleAudioImpact>();
		}
	}
	
	public void Reset() {
		airborne = false;
	}
	
	void Update() {
		// Send variables that we've set to the skid and engine audio scripts
		if(engine) {
			engine.rpm = rpm;
			engine.throttle = throttle;
			engine.enabled = true;
			engine.useLightweightAudio = true;
		}
		
		if(skid) {
			skid.skidAmount = normalizedSkid;
		}
	}
	
	public void ChangeGear(int newGear) {
		if(engine != null) {
			engine.ChangeGear(newGear);
		}
	}
	
	public void FlameHit() {
		if(impactAudio) {
			impactAudio.Play("flameHit", -1);
		}
	}
	
	public void RailgunHit(int powerupLevel) {
		if(impactAudio) {
			impactAudio.Play("railgunHit", powerupLevel);
		}
	}
	
	public void TimeBombAttach(int powerupLevel) {
		if(impactAudio) {
			impactAudio.Play("timebombAttach", powerupLevel);
		}
	}
	
	public void TimeBombExplode() {
		if(impactAudio) {
			impactAudio.Play("timebombExplode", -1);
		}
	}
	
	public void TimeBombDropExplode(int powerupLevel) {
		if(impactAudio) {
			impactAudio.Play("timebombDropExplode", powerupLevel);
		}
	}
	
	public void MissileExplode(int powerupLevel) {
		if(impactAudio) {
			impactAudio.Play("missileExplode", powerupLevel);
		}
	}
	
	public void ShortcutPortalExplode(int powerupLevel) {
		if(impactAudio) {
			impactAudio.Play("portalExplode", powerupLevel);
		}
	}
	
	public void SpeedBoostHit(bool paid) {
		if(impactAudio) {
			impactAudio.Play("speedBoost", paid ? 1 : 0);
		}
	}
	
}
