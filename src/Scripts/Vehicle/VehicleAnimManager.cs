/*
 * Drives the animations of a vehicle's attached weapon models for each power-up type.
 * AttachObjects records left and right launcher prefabs, animated models and fake weapons, and the
 * Play methods start named clips on those models according to weaponType. PlayRetractAnimation
 * starts the retract clips and sets deleteAttachments. Update then polls each frame until the
 * retract and fire clips stop, destroys the launchers and resets the type, and it can pick up a
 * queued weapon through RacePickup. Update also times the portal generator's fire clip, holding it
 * partway and releasing it so it ends at the charge time. Portal firing and queued deploys read a
 * CarSim on the same object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class VehicleAnimManager : MonoBehaviour
{
	/// <summary>
	/// Prefab fields hold the launcher objects that are destroyed and counted as launchers. Model
	/// fields hold the objects whose Animation component plays the clips. Fake weapons are
	/// destroyed whenever the weapon is retracted or replaced.
	/// </summary>
	public GameObject m_leftWeaponPrefab = null;
	public GameObject m_rightWeaponPrefab = null;
	public GameObject m_leftWeaponModel = null;
	public GameObject m_rightWeaponModel = null;
	public GameObject m_leftFakeWeapon = null;
	public GameObject m_rightFakeWeapon = null;
	
	//Rocket Animations
	private string wpnRLauncherLDeploy = "Deploy";
	private string wpnRLauncherLFire = "Fire";
	private string wpnRLauncherLRetract = "Retract";
	private string wpnRLauncherRDeploy = "Deploy";
	private string wpnRLauncherRFire = "Fire";
	private string wpnRLauncherRRetract = "Retract";
	
	//Warp Gun Animations
	private string wpnPGeneratorDeploy = "oob_Wpn_PGenerator02_Deploy";
	private string wpnPGeneratorIdle = "oob_Wpn_PGenerator02_Ready";
	private string wpnPGeneratorFire = "oob_Wpn_PGenerator02_Fire";
	private string wpnPGeneratorRetract = "oob_Wpn_PGenerator02_Retract";

	//Timebomb Animations
	private string wpnTBThrowerLDeploy = "Deploy";
	private string wpnTBThrowerLFire = "Fire";
	private string wpnTBThrowerLReload = "Reload";
	private string wpnTBThrowerLRetract = "Retract";
	private string wpnTBThrowerRDeploy = "Deploy";
	private string wpnTBThrowerRFire = "Fire";
	private string wpnTBThrowerRReload = "Reload";
	private string wpnTBThrowerRRetract = "Retract";

	//Flamethrower Animations
	private string wpnFThrowerLDeploy = "oob_Wpn_FThrowerRear01_Deploy";
	private string wpnFThrowerLIdle = "oob_Wpn_FThrowerRear01_Ready";
	private string wpnFThrowerLRetract = "oob_Wpn_FThrowerRear01_Retract";
	private string wpnFThrowerRDeploy = "oob_Wpn_FThrower01L_Deploy";
	private string wpnFThrowerRRetract = "oob_Wpn_FThrower01L_Retract";

	//RailGun Animations
	private string wpnRailGunLDeploy = "oob_Wpn_Railgun01L_Deploy";
	private string wpnRailGunLFire = "oob_Wpn_Railgun01L_Fire";
	private string wpnRailGunLRetract = "oob_Wpn_Railgun01L_Retract";
	
	private string wpnRailGunRDeploy = "oob_Wpn_Railgun01R_Deploy";
	private string wpnRailGunRFire = "oob_Wpn_Railgun01R_Fire";
	private string wpnRailGunRRetract = "oob_Wpn_Railgun01R_Retract";
	
	/// <summary>
	/// Selects the clip set used by every Play method and by the cleanup in Update; with NONE no
	/// case matches, and those calls do nothing.
	/// </summary>
	private PowerUpType weaponType = PowerUpType.OOB_POWERUPTYPE_NONE;

	/// <summary>
	/// Set by PlayRetractAnimation. It is cleared by Update once every side's clips have stopped,
	/// and by AttachObjects when new objects replace the old.
	/// </summary>
	private bool deleteAttachments = false;
	/// <summary>
	/// Set from outside this class. While true, AttachObjects records only the type and
	/// PlayDeployAnimation does nothing, and the retract cleanup in Update ends by picking up the
	/// racer's current power-up.
	/// </summary>
	public bool waitToDeploy = false;
	
	public bool					m_warpgunIsFiring = false;					// currently animating, dont let anything else go wild!
	public float				m_warpgunLaunchFreezeTime = 0.0f;		// time to stop the animation
	public float				m_warpgunLaunchFlingTime = 0.0f;		// time to accellerate the amimation to final launch
	public float				m_warpgunLaunchDoneTime = 0.0f;			// MASTER COMMAND (GAME LOGIC) FOR REENABLING THE WEAPONS ANIMATION MANAGER AND WEAPONS
	public float				m_warpgunLaunchFreezeAnimationTime = 0.0f;	// time in animation at which to hold
	public bool					m_warpgunHolding = false;				// currently holding in animation!
	public float				m_warpgunChargeTime = 0.0f;				// how long we're holding (part of charge time)
	
	/// <summary>
	/// Stops the models' clips and drops their references without destroying the models, destroys
	/// the launcher prefabs and fake weapons, and cancels a queued deploy. It leaves weaponType and
	/// deleteAttachments untouched; AttachObjects clears the latter itself.
	/// </summary>
	public void CleanUp()
	{
		if( m_leftWeaponModel != null ) 
		{ 
			m_leftWeaponModel.animation.Stop();
			m_leftWeaponModel = null;
		}

		if( m_rightWeaponModel != null ) 
		{ 
			m_rightWeaponModel.animation.Stop();
			m_rightWeaponModel = null;
		}
		
		// Unity's Destroy takes effect at the end of the frame, so the references are cleared now
		// to make the launcher count read zero at once.
		if( m_leftWeaponPrefab != null ) { Destroy( m_leftWeaponPrefab ); m_leftWeaponPrefab = null; }
		if( m_rightWeaponPrefab != null ) { Destroy( m_rightWeaponPrefab ); m_rightWeaponPrefab = null; }

		DestroyFakeWeapons();
		waitToDeploy = false;
	}

	void Awake()
	{
		m_warpgunIsFiring = false;
	}
	
	// Update is called once per frame
	void Update()
	{
		// Timing set by PlayFireAnimation: past the freeze time the clip is held at the freeze
		// point, past the fling time it runs at speed 1 again, and past the done time firing ends.
		if( m_warpgunIsFiring )
		{
			if( Time.time > m_warpgunLaunchDoneTime )
			{
				m_warpgunIsFiring = false;
			}
			// The fling test comes first, so once its time has passed the freeze branch is never
			// taken, and speed 1 is set every frame with no seek. If chargeTime is short enough
			// that the fling time falls before the freeze time, the clip is never held.
			if( Time.time > m_warpgunLaunchFlingTime )
			{
				// set animation speed to 1
				SetWarpgunAnimationSpeed( 1.0f, -1.0f );
			}
			else 
				if( Time.time > m_warpgunLaunchFreezeTime && !m_warpgunHolding )
				{
					// set animation speed to 0.0f;
					SetWarpgunAnimationSpeed( 0.0f, m_warpgunLaunchFreezeAnimationTime );
					// Marks the hold as done so later frames do not seek back to the freeze point.
					m_warpgunHolding = true;
				}
		}

		// Retract cleanup: each side's launcher is destroyed once that side's fire and retract
		// clips have stopped, and the state resets only when every side in use is finished.
		if( deleteAttachments )
		{
			// Reset each frame, so a side counts as done only when, in this frame, it has no model
			// or its clips have stopped.
			bool leftDone = false;
			bool rightDone = false;

			switch( weaponType )
			{
			case PowerUpType.OOB_POWERUPTYPE_ROCKET:
				if( m_leftWeaponModel )
				{
					if( !m_leftWeaponModel.animation.IsPlaying( wpnRLauncherLRetract )
						&& !m_leftWeaponModel.animation.IsPlaying( wpnRLauncherLFire ) )
					{
						Destroy( m_leftWeaponPrefab );
						leftDone = true;
					}
				}
				else leftDone = true;
				
				if( m_rightWeaponModel )
				{
					if( !m_rightWeaponModel.animation.IsPlaying( wpnRLauncherRRetract )
						&& !m_rightWeaponModel.animation.IsPlaying( wpnRLauncherRFire ) )
					{
						Destroy( m_rightWeaponPrefab );
						rightDone = true;
					}
				}
				else rightDone = true;
				
				// Only when both sides are done does the flag clear and the type return to NONE,
				// which lets the queued-deploy step below run.
				if( rightDone && leftDone ) 
				{
					deleteAttachments = false;
					weaponType = PowerUpType.OOB_POWERUPTYPE_NONE;
				}
				break;
			case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB:
				if( m_leftWeaponModel )
				{
					if( !m_leftWeaponModel.animation.IsPlaying( wpnTBThrowerLRetract )
						&& !m_leftWeaponModel.animation.IsPlaying( wpnTBThrowerLFire ) )
					{
						Destroy( m_leftWeaponPrefab );
						leftDone = true;
					}
				}
				else leftDone = true;
				
				if( m_rightWeaponModel )
				{
					if( !m_rightWeaponModel.animation.IsPlaying( wpnTBThrowerRRetract )
						&& !m_rightWeaponModel.animation.IsPlaying( wpnTBThrowerRFire ) )
					{
						Destroy( m_rightWeaponPrefab );
						rightDone = true;
					}
				}
				else rightDone = true;
				
				if( rightDone && leftDone ) 
				{
					deleteAttachments = false;
					weaponType = PowerUpType.OOB_POWERUPTYPE_NONE;
				}
				break;
			case PowerUpType.OOB_POWERUPTYPE_PORTAL:
				if( m_leftWeaponModel )
				{
					if( !m_leftWeaponModel.animation.IsPlaying( wpnPGeneratorRetract )
						&& !m_leftWeaponModel.animation.IsPlaying( wpnPGeneratorFire ) )
					{
						Destroy( m_leftWeaponPrefab );
						leftDone = true;
					}
				}
				else leftDone = true;
				
				// The portal generator uses only the left side, so the right slot is not waited
				// on.
				if( leftDone ) 
				{
					deleteAttachments = false;
					weaponType = PowerUpType.OOB_POWERUPTYPE_NONE;
				}
				break;
			case PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER:
				if( m_leftWeaponModel )
				{
					// No fire clip is named for the flamethrower, so only the retract clip is
					// waited on.
					if( !m_leftWeaponModel.animation.IsPlaying( wpnFThrowerLRetract ) )
					{
						Destroy( m_leftWeaponPrefab );
						leftDone = true;
					}
				}
				else leftDone = true;
				
				if( m_rightWeaponModel )
				{
					if( !m_rightWeaponModel.animation.IsPlaying( wpnFThrowerRRetract ) )
					{
						Destroy( m_rightWeaponPrefab );
						rightDone = true;
					}
				}
				else rightDone = true;
				
				if( rightDone && leftDone ) 
				{
					deleteAttachments = false;
					weaponType = PowerUpType.OOB_POWERUPTYPE_NONE;
					print( GetOwnerName() + " Flamethrower retracted... " );
				}
				break;
				case PowerUpType.OOB_POWERUPTYPE_RAILGUN:
				if( m_leftWeaponModel )
				{
					if( !m_leftWeaponModel.animation.IsPlaying( wpnRailGunLRetract )
						&& !m_leftWeaponModel.animation.IsPlaying( wpnRailGunLFire ) )
					{
						Destroy( m_leftWeaponPrefab );
						leftDone = true;
					}
				}
				else leftDone = true;
				
				if( m_rightWeaponModel )
				{
					if( !m_rightWeaponModel.animation.IsPlaying( wpnRailGunRRetract )
						&& !m_rightWeaponModel.animation.IsPlaying( wpnRailGunRFire ) )
					{
						Destroy( m_rightWeaponPrefab );
						rightDone = true;
					}
				}
				else rightDone = true;
				
				if( rightDone && leftDone ) 
				{
					deleteAttachments = false;
					weaponType = PowerUpType.OOB_POWERUPTYPE_NONE;
				}
				break;
			}

			// This check sits inside the cleanup block, so a queued deploy is picked up only in
			// the frame the cleanup finishes; while deleteAttachments is false it is never
			// reached.
			if( waitToDeploy && !deleteAttachments )
			{
				waitToDeploy = false;
				CarSim local = gameObject.GetComponent< CarSim >();
				// The weapon comes from the racer's vehicle instance, not from the type
				// AttachObjects stored. waitToDeploy is already false, so an AttachObjects call
				// reached from a pickup replaces the objects instead of only recording the type.
				weaponType = local.Racer.VehicleInstance.currentPowerUp;
				
				if( weaponType != PowerUpType.OOB_POWERUPTYPE_NONE )
				{
					print( GetOwnerName() + " Retract finished, acquiring queued weapon: " + weaponType );
					if( weaponType != PowerUpType.OOB_POWERUPTYPE_NONE )
					{
						switch( weaponType )
						{
						case PowerUpType.OOB_POWERUPTYPE_PORTAL:
							RacePickup.PickupPortalGenerator( local ); // this will call AttachObjects
							break;
						case PowerUpType.OOB_POWERUPTYPE_ROCKET: 
							RacePickup.PickupRocketLauncher( local );
							break;
						case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB: 
							RacePickup.PickupTimeBomb( local );
							break;
						case PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER:
							RacePickup.PickupFlameThrower( local );
							break;
						case PowerUpType.OOB_POWERUPTYPE_RAILGUN:
							RacePickup.PickupRailGun( local );
							break;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Applies to every AnimationState on the left model, not only the fire clip. forceTime seeks
	/// only when it is above zero, so the default of -1 keeps the current time, and a time of 0
	/// cannot be forced.
	/// </summary>
	void SetWarpgunAnimationSpeed( float speed, float forceTime = -1.0f )
	{
		if( m_leftWeaponModel )
		{
			foreach (AnimationState state in m_leftWeaponModel.animation)
			{
				state.speed = speed;
				if( forceTime > 0.0f )
				{
					state.time = forceTime;
				}
			}
		}
	}

	// If you want to play two animations on the same component (in this case an animation component),
	// Unity requires you to name them and call them by name (max one animation component per game object).
	// That means it's a problem if we have rights only attached to an object on the right therefor having rights as it's only object
	public void AttachObjects( GameObject leftPrefab, GameObject rightPrefab,
		GameObject leftModel, GameObject rightModel, 
		GameObject leftFakeWeapon, GameObject rightFakeWeapon,
		PowerUpType type )
	{
		// With a deploy queued, the passed objects are neither stored nor destroyed here, and only
		// the type changes. Otherwise CleanUp destroys the previous launchers and fake weapons
		// before the new ones are taken.
		if( !waitToDeploy )
		{
			CleanUp();
			
			deleteAttachments = false;
			
			m_leftWeaponPrefab = leftPrefab;
			m_rightWeaponPrefab = rightPrefab;
			m_leftWeaponModel = leftModel;
			m_rightWeaponModel = rightModel;
			m_leftFakeWeapon = leftFakeWeapon;
			m_rightFakeWeapon = rightFakeWeapon;
		}
		
		weaponType = type;
	}
	
	/// <summary>
	/// Counts the filled fake-weapon slots, from 0 to 2.
	/// </summary>
	public int GetFakeWeaponCount() 
	{
		int i = 0;
		if( m_leftFakeWeapon != null ) i++;
		if( m_rightFakeWeapon != null ) i++;
		return i;
	}
	
	public GameObject GetFakeWeapon( int idx ) 
	{ 
		// Index 0 is always the left slot and 1 the right; an index at or above the filled-slot
		// count, or any other value, yields null.
		if( idx >= GetFakeWeaponCount() ) return null;
		
		GameObject ret = null;
		switch( idx )
		{
		case 0: ret = m_leftFakeWeapon; break;
		case 1: ret = m_rightFakeWeapon; break;
		}

		return ret;
	}

	public int GetLauncherCount() 
	{
		int i = 0;
		if( m_leftWeaponPrefab != null ) i++;
		if( m_rightWeaponPrefab != null ) i++;
		return i;
	}

	public GameObject GetLauncher( int idx ) 
	{ 
		// Uses the same slot rule as GetFakeWeapon, applied to the launcher prefabs.
		if( idx >= GetLauncherCount() ) return null;
		
		GameObject ret = null;
		switch( idx )
		{
		case 0: ret = m_leftWeaponPrefab; break;
		case 1: ret = m_rightWeaponPrefab; break;
		}
		
		return ret;
	}
	
	public void PlayDeployAnimation( bool leftSide, bool rightSide = false )
	{
		// A queued deploy suppresses every deploy clip. Right defaults to false, so a
		// single-argument call deploys only the left side.
		if( waitToDeploy ) return;
		
		switch( weaponType )
		{
		case PowerUpType.OOB_POWERUPTYPE_ROCKET:
			if( leftSide && m_leftWeaponModel )  { m_leftWeaponModel.animation.Play( wpnRLauncherLDeploy ); }
			if( rightSide && m_rightWeaponModel ) { m_rightWeaponModel.animation.Play( wpnRLauncherRDeploy ); }
			break;
		case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB:
			if( leftSide && m_leftWeaponModel )  { m_leftWeaponModel.animation.Play( wpnTBThrowerLDeploy ); }
			if( rightSide && m_rightWeaponModel ) { m_rightWeaponModel.animation.Play( wpnTBThrowerRDeploy ); }
			break;
		case PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER:
			if( leftSide && m_leftWeaponModel )  { m_leftWeaponModel.animation.Play( wpnFThrowerLDeploy ); }
			if( rightSide && m_rightWeaponModel ) { m_rightWeaponModel.animation.Play( wpnFThrowerRDeploy ); }
			break;
		case PowerUpType.OOB_POWERUPTYPE_PORTAL:
			if( leftSide && m_leftWeaponModel ) { m_leftWeaponModel.animation.Play( wpnPGeneratorDeploy ); }
			break;
		case PowerUpType.OOB_POWERUPTYPE_RAILGUN:
			if( leftSide && m_leftWeaponModel )  { m_leftWeaponModel.animation.Play( wpnRailGunLDeploy ); }
			if( rightSide && m_rightWeaponModel ) { m_rightWeaponModel.animation.Play( wpnRailGunRDeploy ); }
			break;

		}
	}
	
	public void PlayFireAnimation( bool leftSide, bool rightSide )
	{
		switch( weaponType )
		{
		case PowerUpType.OOB_POWERUPTYPE_ROCKET:
			if( leftSide && m_leftWeaponModel ) { m_leftWeaponModel.animation.Play( wpnRLauncherLFire ); }
			if( rightSide && m_rightWeaponModel ) { m_rightWeaponModel.animation.Play( wpnRLauncherRFire ); }
			break;
		case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB:
			if( leftSide && m_leftWeaponModel ) { m_leftWeaponModel.animation.Play( wpnTBThrowerLFire ); }
			if( rightSide && m_rightWeaponModel ) { m_rightWeaponModel.animation.Play( wpnTBThrowerRFire ); }
			break;
		case PowerUpType.OOB_POWERUPTYPE_PORTAL:
			if( leftSide && m_leftWeaponModel )
			{
				m_leftWeaponModel.animation.Play( wpnPGeneratorFire );
				
				// With these values fireHoldTime is 15/20 × 2/3 = 0.5 s and fireAccelerateTime is
				// 1/6 s.
				float totalFireAnimTime = 2.0f/3.0f;
				
				float frameHoldStartTime = 15.0f;
				float frameAccelerateTime = 20.0f;
				
				CarSim localCarSim = gameObject.GetComponent< CarSim >();
				// The charge time comes from the racer's weapon upgrades for this car's
				// configuration.
				float chargeTime = localCarSim.Racer.playerGameData.weaponUpgrades.GetPortalChargeTime( localCarSim.Racer.VehicleInstance.GetCarConfig() );
				
				float fireHoldTime = frameHoldStartTime/frameAccelerateTime * totalFireAnimTime;
				float fireAccelerateTime = totalFireAnimTime - fireHoldTime;
				
				m_warpgunIsFiring = true;
				m_warpgunHolding = false;
				// Example: at Time.time 10 with chargeTime 2, Update holds the clip 0.5 s in from
				// 10.5. It releases the clip at about 11.83 so the last 1/6 s plays out, and
				// firing ends at 12.
				m_warpgunLaunchFreezeTime = Time.time + fireHoldTime;
				m_warpgunLaunchFlingTime = Time.time + chargeTime - fireAccelerateTime;
				m_warpgunLaunchDoneTime = Time.time + chargeTime;
				m_warpgunLaunchFreezeAnimationTime = fireHoldTime;
				m_warpgunChargeTime = chargeTime;
				
				// Restores speed 1 in case an earlier fire left the clip frozen, without seeking.
				SetWarpgunAnimationSpeed( 1.0f, -1.0f );
			}
			break;
		case PowerUpType.OOB_POWERUPTYPE_RAILGUN:
			if( leftSide && m_leftWeaponModel ) { m_leftWeaponModel.animation.Play( wpnRailGunLFire ); }
			if( rightSide && m_rightWeaponModel ) { m_rightWeaponModel.animation.Play( wpnRailGunRFire ); }
			break;
		}
	}

	/// <summary>
	/// Only time bombs reload. PlayQueued starts the reload after the clip already playing on that
	/// model, such as fire.
	/// </summary>
	public void PlayReloadAnimation( bool leftSide, bool rightSide )
	{
		switch( weaponType )
		{
			case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB:
			if( leftSide && m_leftWeaponModel) { m_leftWeaponModel.animation.PlayQueued( wpnTBThrowerLReload ); }
			if( rightSide && m_rightWeaponModel ) { m_rightWeaponModel.animation.PlayQueued( wpnTBThrowerRReload ); }
			break;
		}
	}

	/// <summary>
	/// Queues the idle clip on the left model for the flamethrower and the portal generator only;
	/// other types ignore the call.
	/// </summary>
	public void PlayIdleAnimation()
	{
		switch( weaponType )
		{
		case PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER:
			if( m_leftWeaponModel ) m_leftWeaponModel.animation.PlayQueued( wpnFThrowerLIdle );
			break;
		case PowerUpType.OOB_POWERUPTYPE_PORTAL:
			if( m_leftWeaponModel ) m_leftWeaponModel.animation.PlayQueued( wpnPGeneratorIdle );
			break;
		}
		return;
	}

	/// <summary>
	/// Stops idle effects, removes fake weapons at once, starts each side's retract, and sets
	/// deleteAttachments so Update destroys the launchers once the clips end. With no models at all
	/// the flag is still set, and Update clears it on its next frame.
	/// </summary>
	public void PlayRetractAnimation() 
	{
		CarSim racerCarSim = gameObject.GetComponent< CarSim >();
		if( ( racerCarSim != null ) && racerCarSim.m_racerFx )
		{
			racerCarSim.m_racerFx.StopAllIdleFx();
		}

		DestroyFakeWeapons();
		
		switch( weaponType )
		{
		case PowerUpType.OOB_POWERUPTYPE_ROCKET:
			// The left side passes dontPlayAudio when a right model exists, so the retract sound
			// plays from one side only.
			if( m_leftWeaponModel ) PlayRetractAnimAndAudio( m_leftWeaponModel, m_leftWeaponPrefab, wpnRLauncherLFire, wpnRLauncherLRetract, m_rightWeaponModel != null );
			if( m_rightWeaponModel ) PlayRetractAnimAndAudio( m_rightWeaponModel, m_rightWeaponPrefab, wpnRLauncherRFire, wpnRLauncherRRetract, false );
			deleteAttachments = true;
			break;
		case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB:
			if( m_leftWeaponModel ) PlayRetractAnimAndAudio( m_leftWeaponModel, m_leftWeaponPrefab, wpnTBThrowerLFire, wpnTBThrowerLRetract, m_rightWeaponModel != null );
			if( m_rightWeaponModel ) PlayRetractAnimAndAudio( m_rightWeaponModel, m_rightWeaponPrefab, wpnTBThrowerRFire, wpnTBThrowerRRetract, false );
			deleteAttachments = true;
			break;
		case PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER:
			print( GetOwnerName() + " Retracting flamethrower..." );
			
			if( m_leftWeaponModel ) PlayRetractAnimAndAudio( m_leftWeaponModel, m_leftWeaponPrefab, null, wpnFThrowerLRetract, m_rightWeaponModel != null );
			if( m_rightWeaponModel ) PlayRetractAnimAndAudio( m_rightWeaponModel, m_rightWeaponPrefab, null, wpnFThrowerRRetract, false );
			deleteAttachments = true;
			break;
		case PowerUpType.OOB_POWERUPTYPE_PORTAL:
			if( m_leftWeaponModel ) PlayRetractAnimAndAudio( m_leftWeaponModel, m_leftWeaponPrefab, wpnPGeneratorFire, wpnPGeneratorRetract, false );
			deleteAttachments = true;
			break;
		case PowerUpType.OOB_POWERUPTYPE_RAILGUN:
			if( m_leftWeaponModel ) PlayRetractAnimAndAudio( m_leftWeaponModel, m_leftWeaponPrefab, wpnRailGunLFire, wpnRailGunLRetract, m_rightWeaponModel != null );
			if( m_rightWeaponModel ) PlayRetractAnimAndAudio( m_rightWeaponModel, m_rightWeaponPrefab, wpnRailGunRFire, wpnRailGunRRetract, false );
			deleteAttachments = true;
			break;
		}
	}
	
	private void PlayRetractAnimAndAudio( GameObject weaponModel, GameObject weaponPrefab, string oldFireAnim, string newRetractAnim, bool dontPlayAudio )
	{
		// When the side's fire clip is still playing, the retract uses Queue mode so it follows
		// the shot; otherwise it uses Stop mode. A null fire clip name, as for the flamethrower,
		// always takes Stop mode.
		AnimationPlayMode playMode = ( oldFireAnim != null && weaponModel.animation.IsPlaying( oldFireAnim ) ) ? AnimationPlayMode.Queue : AnimationPlayMode.Stop;
		weaponModel.animation.Play( newRetractAnim, playMode );
		
		// Every source on the launcher is visited. Sources that are playing are stopped. Among
		// silent sources, only one-shot, non-looping ones whose clip name contains Retract are
		// started, and only when dontPlayAudio is false.
		AudioSource[] audios = weaponPrefab.GetComponents< AudioSource >();
		foreach( AudioSource audio in audios )
		{
			if( audio.isPlaying ) 
			{
				audio.Stop();
			}
			else if( !dontPlayAudio && !audio.playOnAwake && !audio.loop && audio.clip && audio.clip.name.Contains( "Retract" ) )
			{
				audio.Play();	
			}
		}
	}
	
	protected string GetOwnerName()
	{
		// Returns readable placeholders for log lines when the object, its CarSim or its Racer is
		// missing.
		if( this.gameObject == null ) return "'Owner Name Unknown: null gameobject'";
		CarSim localCarSim = this.gameObject.GetComponent< CarSim >();
		if( localCarSim == null ) return "'Owner Name Unknown: null carsim'";
		if( localCarSim.Racer == null ) return "'Owner Name Unknown: null Racer'";
		return localCarSim.Racer.Name;
	}

	/// <summary>
	/// Runs on retract and on cleanup; the references are nulled so GetFakeWeaponCount drops at
	/// once.
	/// </summary>
	private void DestroyFakeWeapons()
	{
		if( m_leftFakeWeapon != null ) 
		{ 
			Destroy( m_leftFakeWeapon );
			m_leftFakeWeapon = null;
		}
		
		if( m_rightFakeWeapon != null ) 
		{ 
			Destroy( m_rightFakeWeapon );
			m_rightFakeWeapon = null;
		}
	}
}
