/*
 * Drives a kart's sounds. Init adds the audio sources and sound components the kart needs, copies
 * this component's settings into them and calls their own Init. Each frame, Update turns the
 * throttle value and the speed from SetMph into simulated gears and revs through ProcessThrottle,
 * then passes the revs and skid level on. Gameplay events call the public methods, which send
 * impact sounds to a child impact object or play clips on the sources. PlaySound needs the Engine
 * that Init adds, so Init must run first; Start only randomises the top revs.
 */
using UnityEngine;

[AddComponentMenu("Dratano Sounds/Car Engine")]
public class DratanoCarAudio : MonoBehaviour {
	/// <summary>
	/// Copied into the engine component only during Init, so changes made after Init are not picked
	/// up.
	/// </summary>
	public string ComplexEngineInit = string.Empty; // Name,Gear0,Gear1,Gear2,Gear3,Gear4,Gear5,Coast,Change
	public string SimpleEngineInit = string.Empty; // EngineName with _coast, _throttle and _dec appended automatically
	
	EngineAudio Engine;
	[System.NonSerialized]
	public bool UseSimpleEngine;
	[System.NonSerialized]
	public bool UseThrottle = true;
	[System.NonSerialized]
	public bool UseSurfaces = true;
	
	[System.NonSerialized]
	public float throttle;
	DratanoSkidAudio Skid;
	DratanoSurfaceAudio Surface;
	
	// skid values
	[System.NonSerialized]
	public int SkidLowRange = 0;
	[System.NonSerialized]
	public int SkidHighRange = 1;
	
	// engine values
	[System.NonSerialized]
	public int LowRevRange = 500;
	[System.NonSerialized]
	public int HighRevRange = 4500;
	public float DopplerLevel = 0;
		
	// volumes
	public float MasterVolume = 0.4f;
	public float SkidMasterVolume = 0.7f;
	
	// priority
	public int SkidPriority = 100;
	public int SurfacePriority = 100;
	
	public float SurfaceVolume = 0.1f;

	public int VehicleLandPriority = 20;
	public int WindLoopPriority = 2;
	// distance
	public int MinimumDistance = 10;
	public int MaximumDistance = 100;
	public AudioRolloffMode RollOffMode = AudioRolloffMode.Linear;
	
	[System.NonSerialized]
	public bool isPlayer;
	
	[System.NonSerialized]
	public bool Active = true;
	
	[System.NonSerialized]
	public float normalizedSkid;
	
	/// <summary>
	/// Write-only: the stored flag lets Update stop the wind loop once the kart is grounded, and
	/// the value is also passed to the skid component when there is one.
	/// </summary>
	public bool airborne {
		set {
			_airborne = value;							
			if(Skid) { Skid.Airborne = value; }
		}
	}
	
	[System.NonSerialized]
	public float rpm;
	
	
	float PortalPlayTimer = 0;
	
	bool _airborne = false;
	
	public AudioClip VehicleLandSound;
	public AudioClip PortalEnterSound;

	public AudioSource railgunLightningLoop;
	public AudioClip railgunLightningLoop_lvl2;
	public AudioClip railgunLightningLoop_lvl3;

	public AudioSource airTrickSource;
	public AudioClip barrelRollClip;
	public AudioClip rotateClip;

	AudioSource VehicleLandSource;
	
	AudioSource WindLoop;
	AudioClip WindLoopClip;
	
	AudioSource PortalSound;
	
	/// <summary>
	/// The gear is 1-based and runs from 1 to MAXGEARS; the arrays below are indexed by GEAR-1, so
	/// only their first six entries are ever read.
	/// </summary>
	private int GEAR = 1;
	private float MAXGEARS = 6;
	float[] GearSubtractions = new float[]{0.7f,0.65f,0.60f,0.55f,0.50f,0.45f,0.40f,0.35f,0.30f};
	float[] GearDelays = new float[]{0.4f,0.4f,0.36f,0.35f,0.30f,0.25f,0.20f,0.15f,0.20f};
	/// <summary>
	/// Revs within the current gear; crossing 1 triggers a gear change.
	/// </summary>
	private float RPM;
	float MPH;
	
	float SinCnt = 0;
	float SinAmt = 50;

	/// <summary>
	/// The upper rev value that ProcessThrottle's output can reach; Start sets it between 3000 and
	/// 3500, and each frame it eases back toward 3000 or higher when the speed is above 80.
	/// </summary>
	float MAXSPEED = 3000;
	float MAXSPEEDCREEP = 0;

	public GameObject impactAudioPrefab;
	private VehicleAudioImpact impactAudio;
	
	void Start () {
		MAXSPEED = 3000 + Random.value * 500.0f;
		MAXSPEEDCREEP = 0;
	}

	/// <summary>
	/// EngineAudio and DratanoSkidAudio are added on every call, unlike the sources guarded by null
	/// checks, so calling this more than once stacks extra components.
	/// </summary>
	public void Init () {
		// Instantiate the impact audio object and parent it to this
		// object so that we can play collision sounds from this object
		// and it always has up to date positioning per object
		if(impactAudioPrefab == null) {
			impactAudioPrefab = SystemAssets.Load("Audio/VehicleAudioImpact") as GameObject;
		}
		if(impactAudioPrefab != null) {
			GameObject go = Instantiate(
				impactAudioPrefab, transform.position, transform.rotation)
				as GameObject;
			go.transform.parent = transform;
			impactAudio = go.GetComponent<VehicleAudioImpact>();
		}
	
		// Dratano: VehicleLandSource is used to independently play a crash sound
		//	when the vehicle drops back to the ground. This is used in race
		//	as the vehicle after it lands, stops playing its skid sounds.
		if(!VehicleLandSource) {
			VehicleLandSource = gameObject.AddComponent<AudioSource>();
			VehicleLandSource.minDistance = 10;
			VehicleLandSource.maxDistance = 100;
			VehicleLandSource.rolloffMode = AudioRolloffMode.Linear;
		}

		#region Creation and setup of sound sources...
		// Dratano: Audio sources. Setup here depending on what features this
		//	jag car has (eg whether or not its the player)
		if(isPlayer && !WindLoop) {
			WindLoop = gameObject.AddComponent<AudioSource>();
			WindLoop.loop = true;
			WindLoopClip = (AudioClip) SystemAssets.Load("Audio/windloop");
			WindLoop.priority = WindLoopPriority;
		}

		if(!airTrickSource) {
			airTrickSource = gameObject.AddComponent<AudioSource>();
			airTrickSource.minDistance = 15.0f;
			airTrickSource.maxDistance = 30.0f;
			airTrickSource.volume = 0.2f;
			airTrickSource.playOnAwake = false;
			airTrickSource.loop = true;
		}
		
		Engine = gameObject.AddComponent<EngineAudio>();
		Skid = gameObject.AddComponent<DratanoSkidAudio>();
		
		if(isPlayer && UseSurfaces) {
			Surface = gameObject.AddComponent<DratanoSurfaceAudio>();
			Surface.Priority = SurfacePriority;
			Surface.Volume = SurfaceVolume;
			Surface.Init();
		}
		#endregion
		
		#region EngineAudio parameter setup
		// Every setting is copied before Engine.Init is called.
		if(Engine) {
			Engine._SoundType = EngineAudio.SoundType.Engine;
			Engine.ComplexEngineString = ComplexEngineInit;
			Engine.SimpleEngineString = SimpleEngineInit;
			Engine.UseSimpleEngine = UseSimpleEngine;
			Engine.UseThrottle = UseThrottle;
			Engine.LowRevRange = LowRevRange;
			Engine.HighRevRange = HighRevRange;
			Engine.MasterVolume = MasterVolume;
			Engine.MinimumDistance = MinimumDistance;
			Engine.MaximumDistance = MaximumDistance;
			Engine.RollOffMode = RollOffMode;
			Engine.DopplerLevel = DopplerLevel;
			Engine.Active = Active;
			
			Engine.Init();
		}
		#endregion
		
		#region DratanoSkidAudio parameter setup
		if(Skid) {
			Skid.Priority = SkidPriority;
			
			Skid.Init();
			Skid.Active = true;
		}
		#endregion

		#region DratanoSurface parameter setup

		if(isPlayer) {
			PortalSound = gameObject.AddComponent<AudioSource>();
		}

		#endregion
	}
	
	public void Stop () {
		if(Engine) {
			Engine.Active = false;
		}
		
		if(Skid) {
			Skid.Active = false;
		}
		
		if(Surface) {
			Surface.Active = false;
		}
	}
	
	float FallCounter;
	/// <summary>
	/// Returns a rev value for the engine sound, from about 500 up to MAXSPEED plus creep, with a
	/// small wobble added.
	/// </summary>
	float ProcessThrottle (float throttle) {
		// emulate car
		if(GEAR == MAXGEARS) {
			if(MAXSPEEDCREEP < 500) {
				MAXSPEEDCREEP += 15*Time.deltaTime;
			}
		}
		else {
			MAXSPEEDCREEP = 0;
		}
		
		if(MPH > 80) {
			// The creep appears on both sides and cancels out, so MAXSPEED moves a deltaTime
			// fraction of the way toward 3000+(MPH-80)*25. At 100 mph the target is 3500.
			MAXSPEED += (((3000+MAXSPEEDCREEP+(MPH-80)*25) - (MAXSPEED+MAXSPEEDCREEP))*(Time.deltaTime));
		}
		else {
			MAXSPEED += (((3000+MAXSPEEDCREEP) - (MAXSPEED + MAXSPEEDCREEP))*(Time.deltaTime));
		}
		
		// handle fall to gear when gear changes
		if(FallCounter > 0) {
			FallCounter -= Time.deltaTime;
			
			
			RPM += ((0.0f - RPM)*1.0f*Time.deltaTime);
		}
		else {			
			// simulate gear change
			float _throttle = Mathf.Abs(throttle);
			
			if(throttle < 0) {
				GEAR = 1;
			}
		
			if(throttle != 0) {
				_throttle *= Time.deltaTime;
				
				// Higher gears climb more slowly. At full throttle, gear 1 gains 0.25 per second
				// and takes about 4 seconds to pass 1; gear 2 takes about 8 seconds.
				RPM += (_throttle/(GEAR*4.0f));
				
				// change gear
				if(RPM > 1) {
					if(throttle > 0) {
						float r = RPM;
						RPM -= GearSubtractions[GEAR-1];
						
						if(GEAR < MAXGEARS) {
							GEAR ++;
							
							FallCounter = GearDelays[GEAR-1];
							
							// Restores the revs from before the subtraction, so an upshift keeps
							// RPM just above 1 while the delay pulls it down.
							RPM = r;
							
							if(isPlayer) {
								PlaySound("GEAR");
							}
						}
						else {
							RPM = 1;
						}
					}
					else {
						RPM = 1;
					}
				}
				else if(RPM < 0) {
					RPM = 1;
					GEAR --;
					
					if(isPlayer) {
						PlaySound("GEAR");
					}
					
					if(GEAR == 0) GEAR = 1;
				}
			}
			else {
				// With no throttle, the gear drops straight to 1 and the revs fall by 0.5 per
				// second, stopping at 0.
				GEAR = 1;
				
				RPM -= (Time.deltaTime*0.5f);
				
				if(MPH < 10) {
					GEAR = 1;
				}
				
				if(RPM < 0) {
					if(GEAR > 1) {
						GEAR --;
						RPM += 0.8f;
					}
					else {
						RPM = 0;
					}
				}
			}
		}
		
		// Example: RPM 0.5 at 40 mph gives sin(0.25·π/2) ≈ 0.383, so with MAXSPEED 3000 and no
		// creep g ≈ 500 + 0.383·2500 ≈ 1457. RPM 1 at 80 mph gives exactly MAXSPEED plus creep.
		float flat = FlattenCurve(RPM * (MPH/80.0f)); // MPH/80 when full rpm from empty to 80mph
		
		float g = 500 + flat*((MAXSPEED+MAXSPEEDCREEP) - 500);
		
		// The phase moves forward by a random step of up to 0.2 each frame, so the revs waver by
		// up to ±SinAmt.
		SinCnt += Random.value*0.2f;
		g += Mathf.Sin(SinCnt)*SinAmt;
		
		return g;
	}
	
	float FlattenCurve (float x) {
		return (Mathf.Sin(x*(3.142f/2)));
	}
	
	void Update () {
		PortalPlayTimer += Time.deltaTime;

		if(!_airborne) {
			if(isPlayer && WindLoop && WindLoop.isPlaying) {
				WindLoop.Stop();
			}
		}
		
		if(WindLoop && WindLoop.isPlaying) {
			// The wind fades in at 1 per second up to full volume, and is held at 0 while the
			// listener volume is 0.
			WindLoop.volume = Mathf.Min(1, Mathf.Abs(WindLoop.volume + (1*Time.deltaTime)))*((AudioListener.volume > 0) ? 1 : 0);
		}

		// set engine revs
		if(Engine != null) {
			Engine.Revs = ProcessThrottle(throttle);
			Engine.Throttle = (FallCounter > 0) ? -1 : throttle;
		}
		
		// set skid revs
		if(Skid) {
			Skid.Revs = normalizedSkid;
			Skid.MasterVolume = SkidMasterVolume;
		}
	}
	
	public void PlaySound(string s) {
		Engine.PlaySound(s);	
	}
	
	public void FlameHit() {
		if( impactAudio ) {
			impactAudio.Play("flameHit", -1);
		}
	}
	
	public void TimeBombExplode() {
		if( impactAudio ) {
			impactAudio.Play("timebombExplode", -1);
		}
	}
	
	/// <summary>
	/// A paid boost selects variant 1 and an unpaid one variant 0.
	/// </summary>
	public void SpeedBoostHit(bool paid) {
		if( impactAudio ) {
			impactAudio.Play("speedBoost", paid ? 1 : 0);
		}
	}
	
	public void RailgunHit(int powerupLevel, bool playLightningLoop) {
		if( impactAudio ) {
			impactAudio.Play("railgunHit", powerupLevel);
		}
		if( playLightningLoop ) {
			if( railgunLightningLoop ) {
				// Level 2 or above uses the level-3 clip; every lower level uses the level-2 clip.
				if (powerupLevel >= 2) {
					railgunLightningLoop.clip = railgunLightningLoop_lvl3;
				} else {
					railgunLightningLoop.clip = railgunLightningLoop_lvl2;
				}
				railgunLightningLoop.Play();
			}
		}
	}
	
	public void RailgunLightningStopped() {
		if( railgunLightningLoop ) {
			railgunLightningLoop.Stop();
		}
	}
	
	/// <summary>
	/// The race music is turned down to 75% only while it is playing; its old volume is kept in mv
	/// and restored by StopWind.
	/// </summary>
	public void StartWind() {
		if(WindLoop && WindLoopClip && !WindLoop.isPlaying) {
			WindLoop.volume = 0;
			WindLoop.clip = WindLoopClip;
			WindLoop.bypassEffects = true;
			WindLoop.enabled = true;
			WindLoop.priority = WindLoopPriority;
			WindLoop.Play();
			
			// get the tracks rolloff volume level and reduce it during wind loop
			RaceMusic nri = (RaceMusic) GameObject.FindObjectOfType(typeof(RaceMusic));
			if(nri != null && nri.IsPlaying()) {
				mv = nri.musicSource.volume;
				mvSaved = true;
				nri.musicSource.volume *= 0.75f;
				WindLoop.ignoreListenerVolume = true;
			}
			else {
				WindLoop.ignoreListenerVolume = false;
				mvSaved = false;
			}
		}
	}
	
	float mv;
	bool mvSaved;
	
	public void StopWind() {
		if(WindLoop && WindLoop.isPlaying) {
			WindLoop.Stop();
			
			// set the track back to it's orig rolloff volume
			RaceMusic nri = (RaceMusic) GameObject.FindObjectOfType(typeof(RaceMusic));
			// The music is restored only when StopWind itself stops a loop that is still playing
			// and StartWind had saved a volume.
			if(nri && mvSaved) {
				nri.musicSource.volume = mv;
			}
		}
	}
	
	public void PlayVehicleLand(float vol) {
		if(VehicleLandSource && VehicleLandSound) {
			VehicleLandSource.priority = VehicleLandPriority;
			
			if(AudioListener.volume > 0) {
				// The volume is used as an absolute value capped at 1, so -1.5 plays at full
				// volume.
				VehicleLandSource.PlayOneShot(VehicleLandSound,Mathf.Min(Mathf.Abs(vol),1.0f));	
			}
		}
	}
	
	public void SetMph (float mph) {
		MPH = mph;
		
		if(Surface != null) {
			Surface.mph = mph;
		}
	}
	
	public void SetSurface(GROUND_MATERIAL s) {
		if(Surface != null) {
			Surface.SetSurface(s);
		}
		
		if(Skid) {
			Skid.SetSurface(s);
		}
	}
	
	public void CarHit(float force) {
		int screechImpactType = 0;
		
		// Example: a force of 30 selects impact variant 1, above 40 selects 2, and 20 or less
		// selects 0.
		if(force > 40) {
			screechImpactType = 2;
		}
		else if(force > 20) {
			screechImpactType = 1;
		}
		
		if( impactAudio ) {
			impactAudio.Play("car2car", screechImpactType);
		}
	}
	
	public void WorldHit(GROUND_MATERIAL worldMaterial) {
		if( impactAudio ) {
			switch( worldMaterial ) {
				case GROUND_MATERIAL.METAL: {
					impactAudio.Play("car2metal", -1);
				} break;
				
				case GROUND_MATERIAL.WOOD: {
					impactAudio.Play("car2wood", -1);
				} break;
				
				// Water makes no impact sound; every material other than metal and wood uses the
				// concrete sound.
				case GROUND_MATERIAL.WATER:
					break;
				
				default: {
					impactAudio.Play("car2concrete", -1);
				} break;
			}
		}
	}

	public void PlayPortalSound() {
		// PortalPlayTimer grows in Update, so this plays at most once every 5 seconds; the timer
		// is reset even when the listener is muted.
		if(isPlayer && PortalSound && !PortalSound.isPlaying && PortalPlayTimer > 5.0f && PortalEnterSound) {
			if(AudioListener.volume > 0) {
				PortalSound.PlayOneShot(PortalEnterSound,1.0f);
			}
			PortalPlayTimer = 0;
		}
	}

	/// <summary>
	/// airTrickSource is set to loop when Init creates it, so that trick sound keeps playing until
	/// StopAirTrickSound is called.
	/// </summary>
	public void PlayAirTrickSound(bool barrelRoll) {
		if(barrelRoll) {
			airTrickSource.clip = barrelRollClip;
			airTrickSource.Play();
		} else {
			airTrickSource.clip = rotateClip;
			airTrickSource.Play();
		}
	}

	public void StopAirTrickSound() {
		if(airTrickSource.isPlaying) {
			airTrickSource.Stop();
		}
	}
}
