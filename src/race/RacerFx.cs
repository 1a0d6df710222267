/*
 * Runs the per-racer visual effects in a race: ground dust, exhaust fire, tire smoke and skid
 * marks, flamethrower and fire tracks, on-fire and out-of-bounds auras, railgun, rocket and
 * warpgun effects, the blob shadow and air contrails. Owners wire it up through SetCarsim,
 * SetVehicle, SetWheels and SetLocalPlayer, then call UpdateCarFX each frame. That call runs
 * SetupGFX when needed and then steps each effect family in turn. The public Set, Fire and Create
 * methods mostly start particles and record Time.time deadlines, which the update pass later
 * checks to fade or remove them. Particles come from the FxManager singleton as blendable
 * particles or persistent fx, and StopAllRacerFx tears the effects down and clears m_hasSetupGFX
 * so the next update rebuilds.
 */
using UnityEngine;

public class RacerFx:MonoBehaviour
{
    /// <summary>
    /// Camera distance beyond which the blob shadow projector is switched off; UpdateBlobShadow
    /// starts fading at 75 percent of it, 75 units.
    /// </summary>
    const float BLOB_SHADOW_FADEOUT_DISTANCE = 100.0f;

    /// <summary>
    /// Seconds the flamethrower takes to slerp from its previous aim to a new target direction in
    /// UpdateFlamePosition.
    /// </summary>
    const float FLAMETHROWER_SEEK_TIME = 0.2f;

    /// <summary>
    /// Cleared by Awake, Destroy and StopAllRacerFx; while false, UpdateCarFX and RestartRace
    /// rebuild through SetupGFX, and SetOOB refuses to turn the out-of-bounds effect on.
    /// </summary>
    bool m_hasSetupGFX = false;

    /// <summary>
    /// Camera-distance limits per effect: ground dust and rear tire smoke up to 100 units, exhaust
    /// up to 90, and smoke on steering wheels only up to 30.
    /// </summary>
    const float MAX_GROUND_FX_DRAWDIST = 100.0f;
    const float MAX_EXHAUST_FX_DRAWDIST = 90.0f;
    const float MAX_TIRESMOKE_FX_DRAWDIST = 100.0f;
    const float MAX_TIRESMOKE_FRONTWHEEL_FX_DRAWDIST = 30.0f;

    /// <summary>
    /// Size of every per-wheel array; the wheel array passed to SetWheels must not be longer, as
    /// the asserts in the wheel loops check.
    /// </summary>
    const int MAX_TIRES = 4;

    TireGroundFx[] m_groundFx = new TireGroundFx[MAX_TIRES];
    /// <summary>
    /// Index 0 is the right exhaust bone and index 1 the left, matching the bone lookup in
    /// CreateExhaustFx.
    /// </summary>
    ExhaustFireFx[] m_exhaustFx = new ExhaustFireFx[2];
    TireSmokeFx[] m_tireSmokeFx = new TireSmokeFx[MAX_TIRES];
    /// <summary>
    /// One entry per railgun side, indexed by the side argument of CreateRailgunIdleFx.
    /// </summary>
    RailgunIdleFx[] m_railgunIdleFx = new RailgunIdleFx[2];

    GameObject m_vehicle;
    CarSim m_carSim;
    /// <summary>
    /// Array reference supplied by SetWheels; entries 2 and 3 feed the tire tracks through
    /// GetFireTrackWheel.
    /// </summary>
    CarSim.Wheel[] m_wheels;
    /// <summary>
    /// Counted each frame by UpdateGroundFx and read by UpdateContrails, where zero means airborne;
    /// SetDefaultVars seeds it with MAX_TIRES so contrails stay off until a real count is made.
    /// </summary>
    int m_numWheelsGrounded = 0;

    VehicleAnimManager m_animManager;

    bool m_createdExhaust = false;
    bool m_createdTireSmoke = false;

    bool m_createdFlamethrowerFx = false;
    /// <summary>
    /// Holds the blendable base, puffs, fireball and embers particles plus the persistent glow; its
    /// members are only meaningful while m_createdFlamethrowerFx is true.
    /// </summary>
    FlamethrowerFx m_flamethrower = new FlamethrowerFx();

    /// <summary>
    /// Aim state: SetFlamethrower sets the target, and UpdateFlamePosition slerps
    /// m_currentDirection from m_oldDirection toward it while m_seekTime counts down.
    /// </summary>
    Vector3 m_targetDirection;
    Vector3 m_oldDirection;
    Vector3 m_currentDirection;
    float m_seekTime;
    /// <summary>
    /// When true, the next enabled SetFlamethrower call snaps straight to its target instead of
    /// slerping; set by SetDefaultVars and DestroyFlamethrowerEffect.
    /// </summary>
    bool m_setupFlamethrowLerp = false;

    /// <summary>
    /// Distance from the attach bone at which fireball, embers and glow are placed; it also drives
    /// the base and puff blend, which reaches full at 30.
    /// </summary>
    float m_flameLength;

    Transform m_fireAttachBone;
    /// <summary>
    /// Time.time after which UpdateFire destroys a dying flamethrower; DieoutFlamethrower sets it
    /// one second ahead.
    /// </summary>
    float m_flamethrowerTimeout;
    bool m_flamethrowerDying;

    bool m_createdOnFireFx = false;
    /// <summary>
    /// Time.time at which the on-fire effect is destroyed; its emission stops one second before
    /// that.
    /// </summary>
    float m_onFireTimeout = 0.0f;
    GameObject m_onFireFx1 = null;
    GameObject m_onFireFx2 = null;
    GameObject m_onFireFx3 = null;
    GameObject m_onFireFx4 = null;
    GameObject m_onFireEmbersFx = null;

    RailgunHitFx m_railgunHitFx;

    /// <summary>
    /// Found on the vehicle by CreateFireTracksEffect; it supplies the nozzle transforms that
    /// UpdateFireTracks raycasts from, and while it is null no fire track reaches the ground.
    /// </summary>
    FlamethrowerController m_flameController = null;
    bool m_leavingFireTrails = false;
    /// <summary>
    /// Two tracks for width level 2, one for any other level; bounds the loop in UpdateFireTracks.
    /// </summary>
    int m_numFireTracks = 0;
    /// <summary>
    /// Allocated in SetupGFX with MAX_AIR_CONTRAILS (2) entries, one per possible nozzle.
    /// </summary>
    FireTracksFx[] m_fireTracksFx = null;
    int m_fireTrackWidthLevel = 0;
    int m_fireTrackDistanceLevel = 0;

    /// <summary>
    /// Two holders built by CreateTireTracks and fed from wheels 2 and 3; null until SetLocalPlayer
    /// runs and again after DestroyTireTracks.
    /// </summary>
    TireTracksFx[] m_tireTracksFx = null;
    const int MAX_AIR_CONTRAILS = 2;

    RocketLaunchFx m_rocketLaunchFx = new RocketLaunchFx();

    WarpHitFx m_warpHitFx;
    WarpLaunchFx m_warpLaunchFx;
    WarpIdleFx m_warpIdleFx;
    ParticleRenderer m_warpChargeDotsRenderer;
    /// <summary>
    /// Baseline read from the charge dots renderer when a launch starts; each frame the live value
    /// is computed from this copy, so the reduction never compounds.
    /// </summary>
    float m_warpChargeDotsFxVelocityScale;

    bool m_createdOOBFx = false;

    GameObject m_oobEmbersFx = null;
    GameObject m_oobGlowFx = null;

    Projector m_blobShadowProjector;
    /// <summary>
    /// Per-vehicle copy of the projector material, so writing _Fadeout on it leaves the shared
    /// material and other cars untouched.
    /// </summary>
    Material m_blobShadowMat;

    /// <summary>
    /// Exhaust strength set by SetExhaustFire; UpdateExhaustFx emits only while it is above zero.
    /// </summary>
    float m_ForceExhaustFire = 0.0f;

    const float AIR_CONTRAIL_START_WIDTH = 0.5f;
    const float AIR_CONTRAIL_END_WIDTH   = 0.1f;

    /// <summary>
    /// Public, so Unity serializes them and they can be tuned per instance; the contrail alpha
    /// ramps with speed between the slow and fast values.
    /// </summary>
    public float AIR_CONTRAIL_SLOW_SPEED = 5f;
    public float AIR_CONTRAIL_FAST_SPEED = 25f;

    ContrailFx[] m_contrails = new ContrailFx[MAX_AIR_CONTRAILS];
    bool m_leavingAirContrails = false;

    Vector4 m_contrailColor = Vector4.one;
    float m_contrailSize = 1.0f;

    /// <summary>
    /// Scrolling offset sent to the contrail material as _TextureRoll, wrapped into 0..1.
    /// </summary>
    float m_fakeContrailTextureRoll;

    void Awake()
    {
        // Forces SetupGFX to run on the first UpdateCarFX.
        m_hasSetupGFX = false;
    }

    void OnDestroy()
    {
        // Called by Unity when the component is destroyed; the parameterless Destroy below tears
        // down the racer effects.
        Destroy();
    }

    /// <summary>
    /// Builds the fire track holders, sized by GetTiretrackWidth and the weapon upgrades of
    /// m_carSim's racer, then resets state and spawns the contrails. m_carSim must already be set;
    /// if m_vehicle is not, the track width falls back to the 0.6 default.
    /// </summary>
    void SetupGFX()
    {
        float p_fireTrackWidth = GetTiretrackWidth();
        m_fireTracksFx = new FireTracksFx[MAX_AIR_CONTRAILS];
        for (int i=0; i<MAX_AIR_CONTRAILS; i++) {
            m_fireTracksFx[i] = new FireTracksFx(m_carSim.Racer.playerGameData.weaponUpgrades, p_fireTrackWidth);
        }

        m_hasSetupGFX = true;

        SetDefaultVars();
        CreateAirContrails();
        AdjustLODs();
    }

    void AdjustLODs()
    {
    }

    /// <summary>
    /// Returns per-race flags to their start values. Only the out-of-bounds effect is actually
    /// destroyed here; the other flags are just cleared, so the objects they guarded need to be
    /// gone already, as StopAllRacerFx arranges when called through RestartRace.
    /// </summary>
    void SetDefaultVars()
    {
        if (m_createdOOBFx) {
            Logger.AddMessage("Need to turn off OOB fx, not just force the flag back to false!", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
            SetOOB(false);
        }

        for (int i = 0; i < 2; i++) {
            m_railgunIdleFx[i].deploying = false;
        }

        m_leavingFireTrails = false;
        m_setupFlamethrowLerp = true;
        m_flamethrowerDying = false;
        m_createdOnFireFx = false;

        m_rocketLaunchFx.active = false;

        m_warpHitFx.active = false;

        m_createdOOBFx = false;

        m_ForceExhaustFire = 0.0f;
        // MAX_TIRES reads as all wheels down, so UpdateContrails treats the car as landed until
        // UpdateGroundFx makes a real count.
        m_numWheelsGrounded = MAX_TIRES;

        m_leavingAirContrails = false;
        m_contrailColor = Vector4.one;
        m_contrailSize = 1f;

        m_warpLaunchFx.pointLightOn = false;
    }

    public void RestartRace()
    {
        // StopAllRacerFx always clears m_hasSetupGFX, so SetupGFX runs below every time and
        // SetDefaultVars then runs a second time after it.
        StopAllRacerFx();

        if (!m_hasSetupGFX) {
            SetupGFX();
        }

        SetDefaultVars();
    }

    /// <summary>
    /// Shares its name with UnityEngine.Object.Destroy; calls elsewhere in the class that pass an
    /// object still reach the Unity method, because this overload takes no parameters.
    /// </summary>
    public void Destroy()
    {
        StopAllRacerFx();

        m_hasSetupGFX = false;
    }

    /// <summary>
    /// Stops each wheel's ground fx and destroys its smoke particle without touching
    /// m_createdTireSmoke; StopAllRacerFx calls it after DestroyTireSmokeGroundFx, which has
    /// already cleared that flag.
    /// </summary>
    void DestroyTireSmokeFx()
    {
        if (m_wheels != null) {
            for (int i = 0; i < m_wheels.Length; i++) {
                m_groundFx[i].Stop();

                if (m_tireSmokeFx[i].tireSmoke != null) {
                    m_tireSmokeFx[i].tireSmoke.Destroy();
                }
            }
        }
    }

    // call only once
    public void SetLocalPlayer(bool localPlayer)
    {
        // CreateTireTracks does nothing while tracks exist, so a repeat call cannot change
        // localPlayer; after StopAllRacerFx has nulled the tracks, calling this again is what
        // brings them back, since UpdateTireTracks only logs and returns without them.
        CreateTireTracks(localPlayer);
    }

    public void SetWheels(CarSim.Wheel[] originalWheels)
    {
        // Stores the caller's array itself; its order matters, because wheels 2 and 3 drive the
        // tire tracks, and its length must not exceed MAX_TIRES.
        m_wheels = originalWheels;
    }

    public void SetCarsim(CarSim sim)
    {
        m_carSim = sim;
        // May end up null; the warp launch then keeps its charge effect at the car and skips its
        // charge and fling phases.
        m_animManager = m_carSim.gameObject.GetComponent<VehicleAnimManager>();
    }

    public void SetVehicle(GameObject vehicle)
    {
        m_vehicle = vehicle;

        // The first Projector found under the vehicle is taken as its blob shadow.
        m_blobShadowProjector = m_vehicle.GetComponentInChildren<Projector>();

        if (m_blobShadowProjector != null && m_blobShadowProjector.material != null) {
            // new Material copies the shared material, so the per-car fade below does not leak to
            // other projectors.
            m_blobShadowMat = new Material(m_blobShadowProjector.material);
            m_blobShadowProjector.material = m_blobShadowMat;

            // start with blob shadow turned off
            m_blobShadowMat.SetVector("_Fadeout", new Vector4(0.0f, 0.0f, 0.0f, 0.0f));
        }
    }

    /// <summary>
    /// A null wheel gives a null transform, and parenting to null puts the fx at the scene root.
    /// </summary>
    Transform GetWheelTransform(CarSim.Wheel wheel)
    {
        if (wheel == null) {
            return null;
        }

        return wheel.wheelGraphic;
    }

    /// <summary>
    /// Keeps a ground particle under each grounded non-steering wheel, picked by GroundFxManager
    /// from the wheel's ground material, and counts grounded wheels for the contrails. A particle
    /// is restarted only when the wanted prefab differs from the one already playing, so driving on
    /// one surface keeps the same particle.
    /// </summary>
    void UpdateGroundFx(float speed, float cameraDist)
    {
        // On this tier the method returns before resetting m_numWheelsGrounded, so the count keeps
        // its previous value (MAX_TIRES after SetDefaultVars) and UpdateContrails sees the car as
        // grounded.
        if (OOB.GetDeviceGfxPerformance() == OOB.DeviceGfxPerformance.Q0_Low_NonRetina) {
            return;
        }

        if (m_wheels == null) {
            return;
        }

        GroundFxManager manager = GroundFxManager.GetInstance();
        // Without a manager every ground fx is stopped; the grounded count is left as it was.
        if (manager == null) {
            for (int i=0; i<m_wheels.Length; i++) {
                m_groundFx[i].Stop();
            }
            return;
        }

        m_numWheelsGrounded = 0;

        DebugAssert.Assert(m_wheels.Length <= MAX_TIRES, "Need to increase MAX_TIRES in RacerFx.cs");
        for (int i = 0; i < m_wheels.Length;  i++) {
            // only generate ground fx from wheels
            if (m_wheels[i].collider.isGrounded) {
                m_numWheelsGrounded++;

                // Steering wheels count toward the grounded total but never get ground fx.
                if (m_wheels[i].steerWheel) {
                    continue;
                }

                GROUND_MATERIAL material = m_wheels[i].groundMaterial;
                // if the camera isn't near us, kill the gfx to save perf
                GameObject goal = cameraDist > MAX_GROUND_FX_DRAWDIST ? null : manager.GetGroundFx(material);

                if (goal != m_groundFx[i].lastGroundFx) {
                    m_groundFx[i].Stop();

                    if (goal) {
                        // if we made a fx
                        m_groundFx[i].Start(goal);

                        if (m_groundFx[i].fx != null) {
                            // Parented to the wheel graphic so the fx follows the wheel; the
                            // emitter then sits 0.4 units below its pivot.
                            m_groundFx[i].fx.transform.parent = GetWheelTransform(m_wheels[i]);

                            const float OFFSET_AMT = 0.4f;
                            m_groundFx[i].fx.particleEmitter.transform.localPosition = new Vector3(0.0f, -OFFSET_AMT, 0.0f);
                        }
                    }
                }

                if (m_groundFx[i].fx != null) {
                    // AIR_CONTRAIL_END_WIDTH is 0.1 here, so emission stops below a speed of 0.1
                    // and runs at or above it.
                    if (speed < AIR_CONTRAIL_END_WIDTH) {
                        m_groundFx[i].fx.particleEmitter.emit = false;
                    } else {
                        m_groundFx[i].fx.particleEmitter.emit = true;
                    }
                }
            }
            else {// not grounded, set to null to trigger a new ground fx to be created next frame
                m_groundFx[i].Stop();
            }
        }
    }

    /// <summary>
    /// Creates the puffs, flames and glow for each exhaust bone once. While FxManager has not
    /// finished loading it returns without setting m_createdExhaust, so UpdateExhaustFx retries
    /// every frame; a missing bone leaves that side's entries null, and the update skips them.
    /// </summary>
    void CreateExhaustFx()
    {
        if (m_createdExhaust == false) {
            FxManager fxManager = FxManager.GetInstance();
            if (fxManager.m_fxAllLoaded == false) {
                return;
            }
            
            Transform[] exhaustBones = new Transform[2];
            exhaustBones[0] = OOB.FindBone(m_vehicle.transform, "R_RearExhaust");
            exhaustBones[1] = OOB.FindBone(m_vehicle.transform, "L_RearExhaust");

            for (int i = 0; i < 2; i++) {
                if (exhaustBones[i]) {
                    // fire puff
                    m_exhaustFx[i].firePuffs = fxManager.m_exhaustFirePuffs.CreateBlendableParticle();
                    // flame
                    m_exhaustFx[i].flames = fxManager.m_exhaustFlames.CreateBlendableParticle();
                    // glow
                    m_exhaustFx[i].glow = fxManager.m_exhaustGlow.CreateBlendableParticle();

                    if (m_exhaustFx[i].firePuffs != null && m_exhaustFx[i].firePuffs.fx != null) {
                        m_exhaustFx[i].firePuffs.fx.transform.parent = exhaustBones[i];
                        // The world position assignment is overwritten by the local position on
                        // the next line; the net result is the bone's origin.
                        m_exhaustFx[i].firePuffs.fx.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
                        m_exhaustFx[i].firePuffs.fx.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                        m_exhaustFx[i].firePuffs.fx.transform.forward = exhaustBones[i].forward;
                    }
                    if (m_exhaustFx[i].flames != null && m_exhaustFx[i].flames.fx != null) {
                        m_exhaustFx[i].flames.fx.transform.parent = exhaustBones[i];
                        m_exhaustFx[i].flames.fx.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
                        // AIR_CONTRAIL_END_WIDTH (0.1) serves as the flame's offset along the
                        // bone's local z.
                        m_exhaustFx[i].flames.fx.transform.localPosition = new Vector3(0.0f, 0.0f, AIR_CONTRAIL_END_WIDTH);
                        m_exhaustFx[i].flames.fx.transform.forward = exhaustBones[i].forward;
                    }
                    if (m_exhaustFx[i].glow != null && m_exhaustFx[i].glow.fx != null) {
                        m_exhaustFx[i].glow.fx.transform.parent = exhaustBones[i];
                        m_exhaustFx[i].glow.fx.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
                        m_exhaustFx[i].glow.fx.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                        m_exhaustFx[i].glow.fx.transform.forward = exhaustBones[i].forward;
                    }
                }
            }

            m_createdExhaust = true;
        }
    }

    public void SetExhaustFire(float amount)
    {
        m_ForceExhaustFire = amount;
    }

    /// <summary>
    /// Forwards the duration to both tire track holders; does nothing before SetLocalPlayer or
    /// after DestroyTireTracks.
    /// </summary>
    public void MakeTireTracks(float duration)
    {
        // tell the tiretracks to like... happen.
        if (m_tireTracksFx != null) {
            for (int i = 0; i < MAX_AIR_CONTRAILS; i++) {
                m_tireTracksFx[i].LeaveSkidMarks(duration);
            }
        }
    }

    void UpdateExhaustFx(float speed, float cameraDist)
    {
        // Remote racers skip exhaust on the lowest device tier; the local racer always gets it.
        if (m_carSim.Racer.IsLocalPlayer() == false &&
            OOB.GetDeviceGfxPerformance() == OOB.DeviceGfxPerformance.Q0_Low_NonRetina) {
            return;
        }
        
        CreateExhaustFx();

        if (m_createdExhaust) {
            FxManager fxManager = FxManager.GetInstance();
            float value = 0.0f;

            // value starts at zero, so this is m_ForceExhaustFire clamped below at 0: 0.7 gives
            // 0.7, while -1 gives 0 and switches emission off.
            value = Mathf.Max(value, m_ForceExhaustFire);

            // Only two exhaust sides exist, which the MAX_AIR_CONTRAILS count of 2 matches.
            for (int i = 0; i < MAX_AIR_CONTRAILS; i++) {
                if (m_exhaustFx[i].firePuffs != null && 
                    m_exhaustFx[i].flames != null && 
                    m_exhaustFx[i].glow != null &&
                    m_exhaustFx[i].firePuffs.fx != null && 
                    m_exhaustFx[i].flames.fx != null && 
                    m_exhaustFx[i].glow.fx != null) {
                    if (value == 0 || cameraDist > MAX_EXHAUST_FX_DRAWDIST) {
                        m_exhaustFx[i].firePuffs.fx.particleEmitter.emit = false;
                        m_exhaustFx[i].flames.fx.particleEmitter.emit = false;
                        m_exhaustFx[i].glow.fx.particleEmitter.emit = false;
                        continue;
                    }

                    m_exhaustFx[i].firePuffs.fx.particleEmitter.emit = true;
                    m_exhaustFx[i].flames.fx.particleEmitter.emit = true;
                    m_exhaustFx[i].glow.fx.particleEmitter.emit = true;

                    // The blend is fixed at 1, so the strength from SetExhaustFire only decides on
                    // or off.
                    float blend = 1.0f;

                    fxManager.m_exhaustFirePuffs.Blend(ref m_exhaustFx[i].firePuffs, blend);
                    fxManager.m_exhaustFlames.Blend(ref m_exhaustFx[i].flames, blend);
                    fxManager.m_exhaustGlow.Blend(ref m_exhaustFx[i].glow, blend);
                }
            }
        }
    }

    /// <summary>
    /// One smoke particle per wheel, hung 0.4 below the wheel graphic, facing the wheel's forward
    /// and starting silent; like the exhaust, it is retried each frame until FxManager has loaded.
    /// </summary>
    void CreateTireSmokeFx()
    {
        FxManager fxManager = FxManager.GetInstance();
        if (fxManager.m_fxAllLoaded == false) {
            return;
        }

        DebugAssert.Assert(m_wheels.Length <= MAX_TIRES, "Need to increase MAX_TIRES in RacerFx.cs");
        for (int i = 0; i < m_wheels.Length;  i++) {
            m_tireSmokeFx[i].tireSmoke = fxManager.m_tireSmokeBlender.CreateBlendableParticle();
            if (m_tireSmokeFx[i].tireSmoke != null && m_tireSmokeFx[i].tireSmoke.fx != null) {
                m_tireSmokeFx[i].tireSmoke.fx.transform.parent = GetWheelTransform(m_wheels[i]);
                                        
                const float OFFSET_AMT = 0.4f;
                m_tireSmokeFx[i].tireSmoke.fx.transform.localPosition = new Vector3(0.0f, -OFFSET_AMT, 0.0f);
                m_tireSmokeFx[i].tireSmoke.fx.transform.forward = m_wheels[i].wheelGraphic.forward;
                                        
                m_tireSmokeFx[i].tireSmoke.fx.particleEmitter.emit = false;
            }
        }

        m_createdTireSmoke = true;
    }

    /// <summary>
    /// sliding is 1 minus the dot of the velocity direction with the car's forward: 0 driving
    /// straight, 1 sideways, 2 backwards. A wheel smokes only above 0.05, when grounded on ROAD,
    /// and within its draw distance.
    /// </summary>
    void UpdateTireSmoke(float sliding, float cameraDist)
    {
        FxManager fxManager = FxManager.GetInstance();
        bool skidMark = false;
        float minSlideSpeed = 0.0f;

        if (m_wheels == null) {
            return;
        }
        
        if (m_createdTireSmoke == false) {
            CreateTireSmokeFx();
        }

        if (m_createdTireSmoke == false) {
            return;
        }

        DebugAssert.Assert(m_wheels.Length <= MAX_TIRES, "Need to increase MAX_TIRES in RacerFx.cs");
        for (int i = 0; i < m_wheels.Length;  i++) {
            if (m_wheels[i].collider.isGrounded && sliding > 0.05f) {
                // Rear wheels smoke within 100 units; steering wheels only within 30.
                if ((cameraDist < MAX_TIRESMOKE_FX_DRAWDIST && m_wheels[i].steerWheel == false) || 
                    cameraDist < MAX_TIRESMOKE_FRONTWHEEL_FX_DRAWDIST) {
                    if (m_wheels[i].groundMaterial == GROUND_MATERIAL.ROAD) {
                        const float LOW_SLIDE_BUMP = 15.0f;
                        // Only wheel speed above 15 counts: a wheel moving at 35 gives slide 20,
                        // which sits halfway through the 0..40 Smoothstep range below.
                        float slide = Mathf.Max(0.0f, (Mathf.Abs(m_wheels[i].wheelVelo.magnitude)-LOW_SLIDE_BUMP));
                        // Despite its name this keeps the largest slide of any wheel this frame.
                        minSlideSpeed = Mathf.Max(slide, minSlideSpeed);

                        if (slide > 0.0f) {
                            if (m_tireSmokeFx[i].tireSmoke != null && m_tireSmokeFx[i].tireSmoke.fx.particleEmitter) {
                                m_tireSmokeFx[i].tireSmoke.fx.particleEmitter.emit = true;
                                float blend = OOB.Smoothstep(0.0f, 40.0f, slide);
                                fxManager.m_tireSmokeBlender.Blend(ref m_tireSmokeFx[i].tireSmoke, blend);
                            }
                            skidMark = true;
                        } else if (m_tireSmokeFx[i].tireSmoke != null && m_tireSmokeFx[i].tireSmoke.fx.particleEmitter != null) {
                            m_tireSmokeFx[i].tireSmoke.fx.particleEmitter.emit = false;
                        }
                    } else if (m_tireSmokeFx[i].tireSmoke != null && m_tireSmokeFx[i].tireSmoke.fx.particleEmitter != null) {
                        m_tireSmokeFx[i].tireSmoke.fx.particleEmitter.emit = false;
                    }
                    // Skips the shared emit-off at the loop end, which is reached only when the
                    // wheel is airborne, the car is not sliding, or the camera is too far.
                    continue;
                }
            } 

            if (m_tireSmokeFx[i].tireSmoke != null && m_tireSmokeFx[i].tireSmoke.fx.particleEmitter != null) {
                m_tireSmokeFx[i].tireSmoke.fx.particleEmitter.emit = false;
            }
        }

        // Skid marks need a slide above 15, which means some wheel moving faster than 30; each
        // qualifying frame passes 0.04 to LeaveSkidMarks.
        if (skidMark && m_tireTracksFx != null && minSlideSpeed > 15.0f) {
            for (int i = 0; i < MAX_AIR_CONTRAILS; i++) {
                m_tireTracksFx[i].LeaveSkidMarks(0.04f);
            }
        }
    }

    /// <summary>
    /// Destroys the smoke particles and clears m_createdTireSmoke, so UpdateTireSmoke recreates
    /// them on its next run.
    /// </summary>
    void DestroyTireSmokeGroundFx()
    {
        if (m_createdTireSmoke) {
            if (m_wheels != null) {
                for (int i = 0; i < m_wheels.Length; i++) {
                    if (m_tireSmokeFx[i].tireSmoke != null) {
                        m_tireSmokeFx[i].tireSmoke.Destroy();
                    }
                }
            }
            m_createdTireSmoke = false;
        }
    }

    /// <summary>
    /// Stops rather than destroys each wheel's ground fx; UpdateGroundFx starts fresh ones as
    /// needed.
    /// </summary>
    void DestroyGroundFx()
    {
        if (m_wheels != null) {
            for (int i = 0; i < m_wheels.Length; i++) {
                m_groundFx[i].Stop();
            }
        }
    }

    /// <summary>
    /// Destroys whichever exhaust particles exist and clears the flag so CreateExhaustFx builds new
    /// ones; the forced exhaust level is dropped too.
    /// </summary>
    void DestroyExhaustFx()
    {
        for (int i = 0; i < 2; i++) {
            if (m_exhaustFx[i].firePuffs != null) {
                m_exhaustFx[i].firePuffs.Destroy();
            }
            if (m_exhaustFx[i].flames != null) {
                m_exhaustFx[i].flames.Destroy();
            }
            if (m_exhaustFx[i].glow != null) {
                m_exhaustFx[i].glow.Destroy();
            }
        }

        m_createdExhaust = false;
        m_ForceExhaustFire = 0.0f;
    }

    /// <summary>
    /// Builds the flamethrower particles once and (re)attaches them; a different non-null bone
    /// destroys the current set first, so it is rebuilt on the new bone. Base and puffs are
    /// parented to the bone, pointing along its negative right axis, while fireball, embers and
    /// glow stay unparented and are placed in world space by UpdateFlamePosition.
    /// </summary>
    void CreateFlamethrowerEffect(Transform bone)
    {
        FxManager fxManager = FxManager.GetInstance();

        if (bone && bone != m_fireAttachBone) {
            // kill the effect with old dir and emplace with new dir
            DestroyFlamethrowerEffect();
        }

        Color result;
        int slowness = m_carSim.Racer.playerGameData.weaponUpgrades.GetFlameSlowdown();
        if (slowness == 0) {
            result = Color.white;
        } else {
            result = new Color(0.0f, 0.0f, 1.0f, 1.0f);
        }

        if (m_createdFlamethrowerFx == false) {
            // Only assigned on creation, so a null bone on a later call keeps the previous attach
            // bone.
            m_fireAttachBone = bone;
            m_flamethrower.flamethrowerBase = fxManager.m_flamethrowerBase.CreateBlendableParticle();
            m_flamethrower.flamethrowerFirePuffs = fxManager.m_flamethrowerFirePuffs.CreateBlendableParticle();
            m_flamethrower.fireBall = fxManager.m_flamethrowerFlames.CreateBlendableParticle();
            m_flamethrower.fireEmbers = fxManager.m_flamethrowerEmbers.CreateBlendableParticle();

            m_flamethrower.glow = fxManager.RequestPersistentFx(fxManager.m_flamethrowerGlow);

            m_createdFlamethrowerFx = true;
        }

        if (m_flamethrower.flamethrowerBase != null && m_flamethrower.flamethrowerBase.fx != null) {
            m_flamethrower.flamethrowerBase.fx.transform.parent = m_fireAttachBone;
            m_flamethrower.flamethrowerBase.fx.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
            m_flamethrower.flamethrowerBase.fx.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            m_flamethrower.flamethrowerBase.fx.transform.forward = -m_fireAttachBone.right;
            if (m_flamethrower.flamethrowerBase.fx.particleEmitter != null) {
                m_flamethrower.flamethrowerBase.fx.particleEmitter.emit = true;
            }
        }
        if (m_flamethrower.flamethrowerFirePuffs != null && m_flamethrower.flamethrowerFirePuffs.fx != null) {
            m_flamethrower.flamethrowerFirePuffs.fx.transform.parent = m_fireAttachBone;
            m_flamethrower.flamethrowerFirePuffs.fx.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
            m_flamethrower.flamethrowerFirePuffs.fx.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            m_flamethrower.flamethrowerFirePuffs.fx.transform.forward = -m_fireAttachBone.right;
            if (m_flamethrower.flamethrowerFirePuffs.fx.particleEmitter != null) {
                m_flamethrower.flamethrowerFirePuffs.fx.particleEmitter.emit = true;
            }
        }
        if (m_flamethrower.fireBall != null && m_flamethrower.fireBall.fx != null) {
            // Left unparented so the fireball can be placed at the flame tip and given the
            // vehicle's velocity.
            m_flamethrower.fireBall.fx.transform.parent = null;
            m_flamethrower.fireBall.fx.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
            m_flamethrower.fireBall.fx.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            if (m_flamethrower.fireBall.fx.particleEmitter != null) {
                m_flamethrower.fireBall.fx.particleEmitter.emit = true;
            }
        }
        if (m_flamethrower.fireEmbers != null && m_flamethrower.fireEmbers.fx != null) {
            m_flamethrower.fireEmbers.fx.transform.parent = null;
            m_flamethrower.fireEmbers.fx.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
            m_flamethrower.fireEmbers.fx.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            if (m_flamethrower.fireEmbers.fx.particleEmitter != null) {
                m_flamethrower.fireEmbers.fx.particleEmitter.emit = true;
            }
        }
        if (m_flamethrower.glow) {
            m_flamethrower.glow.transform.parent = null;
            m_flamethrower.glow.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
            m_flamethrower.glow.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            if (m_flamethrower.glow.particleEmitter) {
                m_flamethrower.glow.particleEmitter.emit = true;
            }
        }

        // If we're coming back to life, stop dying
        m_flamethrowerDying = false;
    }

    /// <summary>
    /// Hands each flamethrower particle back to FxManager and always re-arms the snap for the next
    /// SetFlamethrower, even when nothing was created.
    /// </summary>
    void DestroyFlamethrowerEffect()
    {
        if (m_createdFlamethrowerFx) {
            FxManager fxManager = FxManager.GetInstance();
            
            if (m_flamethrower.flamethrowerBase != null) {
                m_flamethrower.flamethrowerBase.Destroy();
            }
            if (m_flamethrower.flamethrowerFirePuffs != null) {
                m_flamethrower.flamethrowerFirePuffs.Destroy();
            }
            if (m_flamethrower.fireBall != null) {
                m_flamethrower.fireBall.Destroy();
            }
            if (m_flamethrower.fireEmbers != null) {
                m_flamethrower.fireEmbers.Destroy();
            }
            if (m_flamethrower.glow) {
                fxManager.DestroyPersistentFx(ref m_flamethrower.glow);
            }
            m_createdFlamethrowerFx = false;
        }

        m_setupFlamethrowLerp = true;
        m_flamethrowerDying = false;
    }

    public void SetOOB(bool on)
    {
        // Turning on is refused with a warning until SetupGFX has run; turning off always goes
        // through.
        if (on) {
            if (!m_hasSetupGFX) {
                Debug.LogWarning("Can't turn OOB on before GFX is setup!");
                return;
            }

            CreateOOBEffect();
        } else {
            DestroyOOBEffect();
        }
    }

    /// <summary>
    /// Puts embers 1 unit above the vehicle's Root bone and a glow at it, both persistent fx
    /// parented so they ride with the car. The created flag is set before the requests, so a failed
    /// request is not retried.
    /// </summary>
    void CreateOOBEffect()
    {
        if (m_createdOOBFx == false) {
            FxManager fxManager = FxManager.GetInstance();

            m_createdOOBFx = true;

            Transform root = OOB.FindBone(m_vehicle.transform, "Root");

            m_oobEmbersFx = fxManager.RequestPersistentFx(fxManager.m_oobEmbers);
            if (m_oobEmbersFx) {
                m_oobEmbersFx.transform.parent = root;
                m_oobEmbersFx.transform.position = Vector3.zero;
                m_oobEmbersFx.transform.forward = root.forward;

                m_oobEmbersFx.transform.localPosition = new Vector3(0.0f, 1.0f, 0.0f);
            }


            m_oobGlowFx = fxManager.RequestPersistentFx(fxManager.m_oobGlow);
            if (m_oobGlowFx) {
                m_oobGlowFx.transform.parent = root;
                m_oobGlowFx.transform.position = Vector3.zero;
                m_oobGlowFx.transform.forward = root.forward;
                m_oobGlowFx.transform.localPosition = Vector3.zero;
            }
        }
    }

    void DestroyOOBEffect()
    {
        if (m_createdOOBFx) {
            FxManager fxManager = FxManager.GetInstance();

            if (fxManager != null) {
                fxManager.DestroyPersistentFx(ref m_oobEmbersFx);
                fxManager.DestroyPersistentFx(ref m_oobGlowFx);
            }

            m_createdOOBFx = false;
        }
    }

    /// <summary>
    /// Stacks four fire layers 1 unit above Root, plus embers at Root; built once, while SetOnFire
    /// moves its end time.
    /// </summary>
    void CreateOnFireEffect()
    {
        if (!m_createdOnFireFx) {

            FxManager fxManager = FxManager.GetInstance();

            m_createdOnFireFx = true;

            Transform root = OOB.FindBone(m_vehicle.transform, "Root");
            Vector3 hover = new Vector3(0.0f, 1.0f, 0.0f);

            m_onFireFx1 = fxManager.RequestPersistentFx(fxManager.m_OnFireRes1);
            if (m_onFireFx1 != null) {
                m_onFireFx1.transform.parent = root;
                m_onFireFx1.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
                m_onFireFx1.transform.localPosition = hover;
                m_onFireFx1.transform.localRotation = Quaternion.identity;
            }

            m_onFireFx2 = fxManager.RequestPersistentFx(fxManager.m_OnFireRes2);
            if (m_onFireFx2 != null) {
                m_onFireFx2.transform.parent = root;
                m_onFireFx2.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
                m_onFireFx2.transform.localPosition = hover;
                m_onFireFx2.transform.localRotation = Quaternion.identity;
            }

            m_onFireFx3 = fxManager.RequestPersistentFx(fxManager.m_OnFireRes3);
            if (m_onFireFx3 != null) {
                m_onFireFx3.transform.parent = root;
                m_onFireFx3.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
                m_onFireFx3.transform.localPosition = hover;
                m_onFireFx3.transform.localRotation = Quaternion.identity;
            }

            m_onFireFx4 = fxManager.RequestPersistentFx(fxManager.m_OnFireRes4);
            if (m_onFireFx4 != null) {
                m_onFireFx4.transform.parent = root;
                m_onFireFx4.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
                m_onFireFx4.transform.localPosition = hover;
                m_onFireFx4.transform.localRotation = Quaternion.identity;
            }

            m_onFireEmbersFx = fxManager.RequestPersistentFx(fxManager.m_OnFireEmbers);
            if (m_onFireEmbersFx != null) {
                m_onFireEmbersFx.transform.parent = root;
                m_onFireEmbersFx.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
                m_onFireEmbersFx.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            }
        }
    }

    void DestroyOnFireEffect()
    {
        if (m_createdOnFireFx) {
            FxManager fxManager = FxManager.GetInstance();

            if (fxManager != null) {
                fxManager.DestroyPersistentFx(ref m_onFireFx1);
                fxManager.DestroyPersistentFx(ref m_onFireFx2);
                fxManager.DestroyPersistentFx(ref m_onFireFx3);
                fxManager.DestroyPersistentFx(ref m_onFireFx4);
                fxManager.DestroyPersistentFx(ref m_onFireEmbersFx);
            }

            m_createdOnFireFx = false;
        }
    }

    /// <summary>
    /// Maps track 0 to wheel 2 and any other value to wheel 3, so the wheel array needs at least
    /// four entries.
    /// </summary>
    CarSim.Wheel GetFireTrackWheel(int which)
    {
        if (m_wheels == null) {
            DebugAssert.Assert(false, "GetFireTrackWheel failed because the wheels have not been assigned yet.");
            return null;
        }
        int chosenWheel;
        switch (which) {
        case 0:
            chosenWheel = 2;
            break;
        default:
        case 1:
            chosenWheel = 3;
            break;
        }
        return m_wheels[chosenWheel];
    }

    /// <summary>
    /// Starts fire tracks. Width level 2 uses nozzles 1 and 2 angled outwards, other levels use
    /// nozzle 0 aimed straight back and down; directions are in car space, and UpdateFireTracks
    /// turns them into world space each frame. A holder already mid-run keeps its particle;
    /// otherwise its old one is destroyed and a silent new one is made from the prefab for the
    /// flame slowdown level.
    /// </summary>
    public void CreateFireTracksEffect(int widthLevel, int durationLevel, int distanceLevel)
    {
        FxManager fxManager = FxManager.GetInstance();

        m_leavingFireTrails = true;
        m_fireTrackWidthLevel = widthLevel;
        m_fireTrackDistanceLevel = distanceLevel;

        int slowness = m_carSim.Racer.playerGameData.weaponUpgrades.GetFlameSlowdown();

        // where is the nozzle?  asplode!
        m_numFireTracks = (widthLevel == 2) ? 2 : 1;
        m_flameController = m_carSim.Racer.VehicleInstance.Vehicle.GetComponentInChildren<FlamethrowerController>();
        
        if (m_flameController) {
            if (m_numFireTracks == 1) {
                m_fireTracksFx[0].m_fireNozzle = m_flameController.m_fxNozzle[0];
                // (0,-5,-5) normalized is about (0,-0.71,-0.71), which points 45 degrees down
                // behind the car.
                m_fireTracksFx[0].m_fireNozzleForward = Vector3.Normalize(new Vector3(0,-5,-5));
            } else {
                m_fireTracksFx[0].m_fireNozzle = m_flameController.m_fxNozzle[1];
                m_fireTracksFx[1].m_fireNozzle = m_flameController.m_fxNozzle[2];
                // An x of plus or minus 2.5 splays the two streams left and right of the
                // single-nozzle direction.
                m_fireTracksFx[0].m_fireNozzleForward = Vector3.Normalize(new Vector3(-2.5f,-5,-5));
                m_fireTracksFx[1].m_fireNozzleForward = Vector3.Normalize(new Vector3(2.5f,-5,-5));
            }
        }        

        for (int i = 0; i < m_numFireTracks; ++i) {
            if (m_fireTracksFx[i] != null && m_fireTracksFx[i].m_leavingFiretracks == false) {
                if (m_fireTracksFx[i].m_fireFx != null) {
                    m_fireTracksFx[i].m_fireFx.Destroy();
                }

                m_fireTracksFx[i].m_fireFx = fxManager.m_fireTracksFx[slowness].CreateBlendableParticle();
                if (m_fireTracksFx[i].m_fireFx != null && m_fireTracksFx[i].m_fireFx.fx) {
                    m_fireTracksFx[i].m_fireFx.fx.particleEmitter.emit = false;
                }

                m_fireTracksFx[i].m_leavingFiretracks = true;
                m_fireTracksFx[i].m_lastIndex = -1;
            }
        }
    }

    /// <summary>
    /// Clears the fire trail flag and has both holders destroy their tracks; the holders themselves
    /// stay allocated.
    /// </summary>
    public void DestroyFireTracks()
    {
        m_leavingFireTrails = false;

        if (m_fireTracksFx != null) {
            for (int i = 0; i < MAX_AIR_CONTRAILS; i++) {
                if (m_fireTracksFx[i] != null) {
                    m_fireTracksFx[i].DestroyFireTracks();
                }
            }
        }
    }

    /// <summary>
    /// Silences and stops both holders that are mid-run without destroying them; unlike
    /// DestroyFireTracks it indexes m_fireTracksFx directly, so SetupGFX must have run.
    /// </summary>
    public void StopFireTracksEffect()
    {
        m_leavingFireTrails = false;

        for (int i = 0; i < MAX_AIR_CONTRAILS; i++) {
            if (m_fireTracksFx[i] != null && m_fireTracksFx[i].m_leavingFiretracks) {
                if (m_fireTracksFx[i].m_fireFx != null && m_fireTracksFx[i].m_fireFx.fx != null) {
                    m_fireTracksFx[i].m_fireFx.fx.particleEmitter.emit = false;
                }
                m_fireTracksFx[i].StopLeavingFireTracks();
            }
        }
    }

    /// <summary>
    /// Gives 0.6 units by default and 0.8 when OOB.strstr finds the muscle car resource name in the
    /// vehicle name.
    /// </summary>
    float GetTiretrackWidth()
    {
        const float DEFAULT_TRACK_WIDTH = 0.6f;
        float width = DEFAULT_TRACK_WIDTH;
        // For bigger cars like the muscle car, a wider mark looks better.
        if (m_vehicle != null && OOB.strstr(m_vehicle.name, "oob_Muscle01_resource")) {
            const float MUSCLE_WIDTH = 0.8f;
            width = MUSCLE_WIDTH;
        }
        return width;
    }

    /// <summary>
    /// Builds both tire track holders only when none exist, setting m_lastIndex to -1 on each new
    /// one.
    /// </summary>
    void CreateTireTracks(bool localPlayer)
    {
        if (m_tireTracksFx == null) {
            m_tireTracksFx = new TireTracksFx[MAX_AIR_CONTRAILS];
            float width = GetTiretrackWidth();
            for (int i = 0; i < MAX_AIR_CONTRAILS; i++) {
                m_tireTracksFx[i] = new TireTracksFx(localPlayer, width);
                if (m_tireTracksFx[i] != null) {
                    m_tireTracksFx[i].m_lastIndex = -1;
                }
            }
        }
    }

    /// <summary>
    /// Destroys both holders and nulls the array, which UpdateTireTracks and MakeTireTracks then
    /// treat as having no tire tracks.
    /// </summary>
    public void DestroyTireTracks()
    {
        if (m_tireTracksFx != null) {
            for (int i = 0; i < MAX_AIR_CONTRAILS; i++) {
                if (m_tireTracksFx[i] != null) {
                    m_tireTracksFx[i].DestroyTireTracks();
                    m_tireTracksFx[i] = null;
                }
            }
            m_tireTracksFx = null;
        }
    }

    /// <summary>
    /// Per-frame step for the flamethrower, then the on-fire effect, then the fire tracks.
    /// </summary>
    void UpdateFire(float speed)
    {
        FxManager fxManager = FxManager.GetInstance();

        if (fxManager == null) {
            return;
        }

        if (m_createdFlamethrowerFx) {
            // Flame length scales base and puffs, clamped at 1: a length of 15 gives 0.5, and 30
            // or more gives 1.
            float blend = OOB.saturate(m_flameLength * (1.0f / 30.0f));

            fxManager.m_flamethrowerBase.Blend(ref m_flamethrower.flamethrowerBase, blend);
            fxManager.m_flamethrowerFirePuffs.Blend(ref m_flamethrower.flamethrowerFirePuffs, blend);

            float pivotSpeed = 40.0f;
            // if going fast, turn down the fireballs
            blend = OOB.Smoothstep(0.0f, pivotSpeed, speed);
            fxManager.m_flamethrowerFlames.Blend(ref m_flamethrower.fireBall, blend);
            fxManager.m_flamethrowerEmbers.Blend(ref m_flamethrower.fireEmbers, blend);

            UpdateFlamePosition();

            // Checked after positioning, so a dying flame still follows its bone until the
            // timeout.
            if (m_createdFlamethrowerFx && m_flamethrowerDying && Time.time > m_flamethrowerTimeout) {
                DestroyFlamethrowerEffect();
            }
        }

        if (m_createdOnFireFx) {
            if (Time.time > m_onFireTimeout) {
                DestroyOnFireEffect();
            } else {
                Vector3 hover = m_vehicle.transform.position;
                hover.y += 1.0f;

                float ONFIRESTOP_TIME = 1.0f;
                // Emission stops for the last second: with 3 s left blend is 1, with 0.5 s left it
                // is 0 and every layer stops emitting, and once the timeout passes the objects are
                // destroyed above.
                float blend = OOB.saturate(m_onFireTimeout - Time.time - ONFIRESTOP_TIME);

                if (blend == 0.0f) {
                    if (m_onFireFx1 != null) {
                        m_onFireFx1.particleEmitter.emit = false;
                    }
                    if (m_onFireFx2 != null) {
                        m_onFireFx2.particleEmitter.emit = false;
                    }
                    if (m_onFireFx3 != null) {
                        m_onFireFx3.particleEmitter.emit = false;
                    }
                    if (m_onFireFx4 != null) {
                        m_onFireFx4.particleEmitter.emit = false;
                    }
                    if (m_onFireEmbersFx != null) {
                        m_onFireEmbersFx.particleEmitter.emit = false;
                    }
                }
            }
        }

        UpdateFireTracks(speed);
    }

    /// <summary>
    /// Bit mask of the Default and DrivableSurface layers for the fire track raycast; Default is
    /// layer 0, giving bit value 1.
    /// </summary>
    int LayerMaskWorld()
    {
        int layermask = 0;

        // We need to know about moving and fixed as well as things without physics
        // I think the right thing to do is to make the wheel test a ray cast against
        // the track instead of a wheel cast which is odd.  The only down side is that
        // this would be a fixed cost by the number of wheels in the physics simulation
        // Alternatively I can raycast closer to the track in wheel space but I have
        // no use for ray casting against other moving cars at the moment.
        layermask = 1 << LayerMask.NameToLayer("Default");
        // The & 31 keeps the shift count within an int's 32 bits.
        layermask |= 1 << (LayerMask.NameToLayer("DrivableSurface") & 31);

        return layermask;
    }

    /// <summary>
    /// Each active track casts a 5-unit ray from its nozzle along the nozzle direction in world
    /// space. A hit lays a track segment at the hit point and normal, and a miss stops the run; the
    /// holder's own update runs either way. The particle then emits at the hit point lifted 0.4,
    /// blended by car speed between 5 and 20.
    /// </summary>
    void UpdateFireTracks ( float speed )
    {
        FxManager fxManager = FxManager.GetInstance();
        int slowness = m_carSim.Racer.playerGameData.weaponUpgrades.GetFlameSlowdown();
        Vector3 hitLoc = Vector3.zero, hitNormal = Vector3.zero;
        for (int i = 0; i < m_numFireTracks; ++i) {
            float MAX_TRACE_DISTANCE = 5.0f; // if you change this, change the number in firetracks.cs TotalAlong

            // check for a contact with a flat ground in the direction of the path.
            // if the flamethrower has two nozzles, we need two rays to cast
            bool hitGround = m_leavingFireTrails && m_flameController != null;
            if (hitGround) {
                Vector3 nozzlePos = m_fireTracksFx[i].m_fireNozzle.position;
                RaycastHit hit;

                Vector3 fwd = m_carSim.transform.TransformDirection(m_fireTracksFx[i].m_fireNozzleForward);

                // if the fire tracks are still going, and we're in the flame button is
                // pressed...
                if (m_leavingFireTrails) {
                    Debug.DrawLine(nozzlePos, nozzlePos + fwd*MAX_TRACE_DISTANCE, Color.yellow);
                    int worldLayerMask = LayerMaskWorld();
                    if (Physics.Raycast(nozzlePos, fwd, out hit, MAX_TRACE_DISTANCE, worldLayerMask)) {
                        hitLoc = hit.point;
                        hitNormal = hit.normal;

                    } else {
                        hitGround = false;
                    }
                }
            }
            
            // create the fire track when the raycast has hit the ground in the
            // direction of the nozzle forward.
            if (hitGround) {
                m_fireTracksFx[i].AddFireTrack(hitLoc, hitNormal, m_fireTrackWidthLevel);
                m_fireTracksFx[i].m_wheelGrounded = true;
            }

            // we always update the fire tracks, whether we hit the ground or not
            else {
                m_fireTracksFx[i].StopFireTracks();
                m_fireTracksFx[i].m_wheelGrounded = false;
            }
            m_fireTracksFx[i].UpdateFireTracks(m_fireTrackDistanceLevel);
            GameObject fireTrackObject = m_fireTracksFx[i].m_fireFx != null ? m_fireTracksFx[i].m_fireFx.fx : null;
            if (fireTrackObject) {
                float blend = OOB.Smoothstep(5.0f, 20.0f, speed);
                bool shouldEmit = m_fireTracksFx[i].m_wheelGrounded && m_leavingFireTrails;
                m_fireTracksFx[i].m_fireFx.fx.particleEmitter.emit = shouldEmit;
                if (shouldEmit) {
                    fxManager.m_fireTracksFx[slowness].Blend(ref m_fireTracksFx[i].m_fireFx, blend);
                    Vector3 liftAmount = new Vector3(0.0f, +0.4f, 0.0f);
                    m_fireTracksFx[i].m_fireFx.fx.transform.localPosition = hitLoc + liftAmount;
                }
            }
        }
    }

    /// <summary>
    /// If the attach bone has been destroyed, tears the flamethrower down and asks FxManager to
    /// clean its persistent list.
    /// </summary>
    void UpdateFlamePosition()
    {
        if (m_fireAttachBone == null) {
            DestroyFlamethrowerEffect();

            FxManager fxManager = FxManager.GetInstance();
            fxManager.CleanupPersistentFxList();
            
            return;
        }
        
        if (m_flamethrower.flamethrowerBase == null) {
            Debug.LogError("RacerFx.UpdateFlamePosition - null flamethrowerBase, tell Sam");
            return;
        }

        if (m_seekTime > 0.0f) {
            // The blend grows as m_seekTime falls: with 0.15 s left of the 0.2 s seek it is 0.25,
            // and at 0 the else branch snaps to the target.
            float blend = (1.0f - (m_seekTime / FLAMETHROWER_SEEK_TIME));
            m_currentDirection = Vector3.Slerp(m_oldDirection, m_targetDirection, blend);

            if (m_flamethrower.flamethrowerBase != null && m_flamethrower.flamethrowerBase.fx) {
                m_flamethrower.flamethrowerBase.fx.transform.forward = m_currentDirection;
            }
            if (m_flamethrower.flamethrowerFirePuffs != null && m_flamethrower.flamethrowerFirePuffs.fx) {
                m_flamethrower.flamethrowerFirePuffs.fx.transform.forward = m_currentDirection;
            }

            m_seekTime = Mathf.Max(0.0f, m_seekTime - Time.deltaTime);
        } else {
            m_currentDirection = m_targetDirection;

            if (m_flamethrower.flamethrowerBase != null && m_flamethrower.flamethrowerBase.fx) {
                m_flamethrower.flamethrowerBase.fx.transform.forward = m_targetDirection;
            }
            if (m_flamethrower.flamethrowerFirePuffs != null && m_flamethrower.flamethrowerFirePuffs.fx) {
                m_flamethrower.flamethrowerFirePuffs.fx.transform.forward = m_targetDirection;
            }
        }

        Vector3 localDirection = m_fireAttachBone.transform.InverseTransformDirection(m_currentDirection);
        // InverseTransformDirection followed by TransformDirection on the same transform cancel
        // out, so fxPos is the bone position plus m_currentDirection times m_flameLength; a length
        // of 10 puts the fireball 10 units out along the aim.
        Vector3 fxPos = m_fireAttachBone.transform.position + m_fireAttachBone.transform.TransformDirection(localDirection) * m_flameLength;

        Vector3 worldVelocity = m_vehicle.rigidbody.velocity;

        if (m_flamethrower.fireBall != null && m_flamethrower.fireBall.fx) {
            // These objects were left unparented in CreateFlamethrowerEffect, so localPosition
            // places them in world space.
            m_flamethrower.fireBall.fx.transform.localPosition = fxPos;
            // New particles start with the vehicle's velocity.
            m_flamethrower.fireBall.fx.particleEmitter.worldVelocity = worldVelocity;
        }
        if (m_flamethrower.fireEmbers != null && m_flamethrower.fireEmbers.fx) {
            m_flamethrower.fireEmbers.fx.transform.localPosition = fxPos;
            m_flamethrower.fireEmbers.fx.particleEmitter.worldVelocity = worldVelocity;
        }
        if (m_flamethrower.glow) {
            m_flamethrower.glow.transform.localPosition = fxPos;
        }
    }

    /// <summary>
    /// Called with enabled true while firing: each call restarts the 0.2 s slerp from the current
    /// direction to the new target, except the first call after a reset, which snaps. A call with
    /// enabled false starts the one-second die-out.
    /// </summary>
    public void SetFlamethrower(Transform bone, bool enabled, Vector3 targetDirection, float flameLength)
    {
        if (enabled) {
            CreateFlamethrowerEffect(bone);
            m_flameLength = flameLength;
            
            if (m_setupFlamethrowLerp) {
                m_currentDirection = m_oldDirection = targetDirection;
                m_seekTime = 0.0f;
                m_setupFlamethrowLerp = false;
            } else {
                m_oldDirection = m_currentDirection;
                m_seekTime = FLAMETHROWER_SEEK_TIME;
            }
            m_targetDirection = targetDirection;
            UpdateFlamePosition();

            m_flamethrowerDying = false;
        } else {
            DieoutFlamethrower();
        }
    }

    /// <summary>
    /// Runs once per die-out. It stops all emitters and clears the base, puff and glow particles at
    /// once, while fireball and embers keep their live particles, then sets the timeout that
    /// UpdateFire uses to destroy everything. A new enabled SetFlamethrower clears the dying flag
    /// and so cancels the destroy.
    /// </summary>
    void DieoutFlamethrower()
    {
        if (m_flamethrowerDying == false) {
            const float FLAMETHROWER_DIETIME = 1.0f;
            float dieSeconds = FLAMETHROWER_DIETIME;

            if (m_flamethrower.fireBall != null) {
                m_flamethrower.fireBall.fx.particleEmitter.emit = false;
            }
            if (m_flamethrower.fireEmbers != null) {
                m_flamethrower.fireEmbers.fx.particleEmitter.emit = false;
            }
            if (m_flamethrower.glow) {
                m_flamethrower.glow.particleEmitter.emit = false;
                m_flamethrower.glow.particleEmitter.ClearParticles();
            }
            if (m_flamethrower.flamethrowerBase != null) {
                m_flamethrower.flamethrowerBase.fx.particleEmitter.emit = false;
                m_flamethrower.flamethrowerBase.fx.particleEmitter.ClearParticles();
            }
            if (m_flamethrower.flamethrowerFirePuffs != null) {
                m_flamethrower.flamethrowerFirePuffs.fx.particleEmitter.emit = false;
                m_flamethrower.flamethrowerFirePuffs.fx.particleEmitter.ClearParticles();
            }

            m_flamethrowerDying = true;
            m_flamethrowerTimeout = Time.time + dieSeconds;
        }
    }

    /// <summary>
    /// Starts the warp launch: idle warpgun fx are removed, the launch lasts duration seconds, and
    /// the ball position is stored in car space so the charge follows the car. Charge dots and
    /// sparks are moved under FxManager's group and positioned every frame by
    /// CalculateWarpgunFireFxPosition.
    /// </summary>
    public void FireWarpgunFx(Transform ballTransform, float duration)
    {
        FxManager fxManager = FxManager.GetInstance();
        if (fxManager == null) {
            return;
        }

        if (ballTransform == null) {
            return;
        }

        DestroyWarpgunIdleFx();

        m_warpLaunchFx.active = true;
        m_warpLaunchFx.duration = duration;
        // A duration of 0 makes this infinity in float arithmetic.
        m_warpLaunchFx.invDuration = 1.0f/duration;
        m_warpLaunchFx.timeout = Time.time + duration;
        
        m_warpLaunchFx.chargeDots = fxManager.RequestPersistentFx(fxManager.m_warpgunLaunchFxChargeDots);
        m_warpLaunchFx.chargeSparks = fxManager.RequestPersistentFx(fxManager.m_warpgunLaunchFxChargeSparks);

        m_warpLaunchFx.ballTransform = ballTransform;
        m_warpLaunchFx.lastBallPosition = CalculateLocalWarpballPosition(ballTransform.position);

        if (FxManager.sm_FXGroup != null) {
            if (m_warpLaunchFx.chargeDots != null) {
                m_warpLaunchFx.chargeDots.transform.parent = FxManager.sm_FXGroup.transform;
                m_warpChargeDotsRenderer = m_warpLaunchFx.chargeDots.GetComponent("ParticleRenderer") as ParticleRenderer;
                m_warpChargeDotsFxVelocityScale = m_warpChargeDotsRenderer.velocityScale;
            }
            if (m_warpLaunchFx.chargeSparks != null) {
                m_warpLaunchFx.chargeSparks.transform.parent = FxManager.sm_FXGroup.transform;
            }
        }

        CalculateWarpgunFireFxPosition();
    }

    /// <summary>
    /// Car-local position, or zero when no car sim is set.
    /// </summary>
    Vector3 CalculateLocalWarpballPosition(Vector3 worldPos)
    {
        if (m_carSim == null) {
            return Vector3.zero;
        }

        Vector3 localPos = m_carSim.transform.InverseTransformPoint(worldPos);
        return localPos;
    }

    Vector3 CalculateWorldWarpballPosition(Vector3 localPos)
    {
        Vector3 worldPos = m_carSim.transform.TransformPoint(localPos);
        return worldPos;
    }

    /// <summary>
    /// Point where the shot ends: offsetDist is 10 + (20 - 10) = 20 units along the velocity when
    /// moving faster than 1 unit per second or airborne, otherwise along the car's forward, then 2
    /// units up.
    /// </summary>
    Vector3 CalculatePortalOpenWorldpos()
    {
        float MIN_OFFSET_DIST = 10.0f;
        float MAX_OFFSET_DIST = 20.0f;

        float offsetDist = MIN_OFFSET_DIST + (MAX_OFFSET_DIST - MIN_OFFSET_DIST);

        Vector3 offsetDir;

        if (m_carSim.rigidbody.velocity.magnitude > 1.0f || m_carSim.isAirborne) {
            // use velocity as long as we're going faster than 1mph

            offsetDir = m_carSim.rigidbody.velocity.normalized * offsetDist;
        } else {
            // if we're pretty much standing still, use the forward direction
            offsetDir = Vector3.Normalize(m_carSim.transform.forward) * offsetDist;
        }

        Vector3 portalHeightOffset = new Vector3(0.0f, 2.0f, 0.0f);

        Vector3 posWorld = m_carSim.transform.position + offsetDir + portalHeightOffset;
        return posWorld;
    }

    /// <summary>
    /// Places the launch effect each frame. While charging it sits on the warp ball and the light
    /// grows: lightScale is 1 minus the remaining charge fraction, so 0.25 s left of a 1 s charge
    /// gives 0.75. After the fling time it travels from the last ball position to the portal point,
    /// and the dots' velocity scale shrinks toward 0 on arrival. Once the anim manager stops
    /// firing, the effect is destroyed.
    /// </summary>
    void CalculateWarpgunFireFxPosition()
    {
        if (m_warpLaunchFx.active == false) {
            return;
        }

        if (m_carSim == null || m_carSim.transform == null) {
            DestroyWarpLaunchFx();
            return;
        }

        Vector3 posWorld = m_carSim.transform.position;

        float blendLightZeroToOne = 0.0f;

        // panning out the "fire" dots from the racer to the portal we're going to make
        float lightScale = 1.0f;
        // Without an anim manager the effect stays at the car with the light at full scale until
        // the timeout set in FireWarpgunFx.
        if (m_animManager != null) {
            if (m_animManager.m_warpgunIsFiring) {
                if (Time.time < m_animManager.m_warpgunLaunchFlingTime) {
                    // charging

                    lightScale = 1.0f - (m_animManager.m_warpgunLaunchFlingTime - Time.time) / m_animManager.m_warpgunChargeTime;

                    if (m_warpLaunchFx.ballTransform != null) {
                        m_warpLaunchFx.lastBallPosition = CalculateLocalWarpballPosition(m_warpLaunchFx.ballTransform.position);
                    }
                    Vector3 posChargeWorld = CalculateWorldWarpballPosition(m_warpLaunchFx.lastBallPosition);

                    posWorld = posChargeWorld;
                } else {
                    // the "shot" part - move acroos
                    float fireBlendOneToZero = OOB.Smoothstep(m_animManager.m_warpgunLaunchFlingTime, m_animManager.m_warpgunLaunchDoneTime, Time.time);

                    Vector3 posChargeWorld = CalculateWorldWarpballPosition(m_warpLaunchFx.lastBallPosition);
                    Vector3 posLaunchWorld = CalculatePortalOpenWorldpos();
                    Vector3 posWorldChosen = Vector3.Slerp(posChargeWorld, posLaunchWorld, fireBlendOneToZero);

                    posWorld = posWorldChosen;

                    blendLightZeroToOne = fireBlendOneToZero;
                }
            } else {
                DestroyWarpLaunchFx();
                return;
            }
        }

        Vector3 forwardWorld = m_carSim.transform.forward; // just set it to our forward so it's always lookin' like we're shootin'

        if (m_warpLaunchFx.chargeDots != null) {
            m_warpLaunchFx.chargeDots.transform.forward = forwardWorld;
            m_warpLaunchFx.chargeDots.transform.localPosition = posWorld;

            if (m_warpChargeDotsRenderer != null) {
                m_warpChargeDotsRenderer.velocityScale = m_warpChargeDotsFxVelocityScale * (1.0f-blendLightZeroToOne);
            }
        }
        if (m_warpLaunchFx.chargeSparks != null) {
            m_warpLaunchFx.chargeSparks.transform.forward = forwardWorld;
            m_warpLaunchFx.chargeSparks.transform.localPosition = posWorld;
        }

        // pass the light scale to the light
        UpdateWarpgunPointLight(posWorld, lightScale);
    }

    /// <summary>
    /// Creates the light once per launch, then keeps it 1 unit above the effect; the scale maps
    /// 0..1 onto 0.25..1, so 0.5 gives 0.625.
    /// </summary>
    void UpdateWarpgunPointLight(Vector3 location, float lightScale)
    {
        // create it once
        if (m_warpLaunchFx.pointLightOn == false) {
            PointLightManager pointLightManager = PointLightManager.GetInstance();
            if (pointLightManager == null) {
                return;
            }

            PointLightManager.PointLightType pLightType = PointLightManager.PointLightType.WARPGUN_LAUNCH;
            m_warpLaunchFx.pointLightObj = pointLightManager.CreatePointLight(pLightType, location);
            m_warpLaunchFx.pointLightScript = m_warpLaunchFx.pointLightObj.GetComponent<PointLightObject>();
            m_warpLaunchFx.pointLightOn = true;
        }

        // light may bounce around a bit
        Vector3 oneUp = new Vector3(0f, 1f, 0f);
        m_warpLaunchFx.pointLightObj.transform.position = location + oneUp;
        m_warpLaunchFx.pointLightScript.OverrideScale(lightScale*0.75f + 0.25f);
    }

    /// <summary>
    /// Returns dots and sparks to FxManager, removes the point light and marks the launch inactive,
    /// which stops UpdateIdleFx from positioning it.
    /// </summary>
    void DestroyWarpLaunchFx()
    {
        FxManager fxManager = FxManager.GetInstance();

        if (fxManager != null) {
            if (m_warpLaunchFx.chargeDots != null) {
                fxManager.DestroyPersistentFx(ref m_warpLaunchFx.chargeDots);
            }
            if (m_warpLaunchFx.chargeSparks != null) {
                fxManager.DestroyPersistentFx(ref m_warpLaunchFx.chargeSparks);
            }
        }

        DestroyWarpgunPointLight();

        m_warpLaunchFx.active = false;
    }

    void DestroyWarpgunPointLight()
    {
        if (m_warpLaunchFx.pointLightOn) {
            m_warpLaunchFx.pointLightOn = false;
            // Destroy with an argument here is UnityEngine.Object.Destroy on the light object.
            Destroy(m_warpLaunchFx.pointLightObj);
        }
    }

    /// <summary>
    /// Spawns a glow 1 unit behind the attach point along its local -z, with the prefab picked by
    /// rocketSpeedLevel, starting with the vehicle's velocity; UpdateIdleFx destroys it 0.35 s
    /// later.
    /// </summary>
    public void FireRocketFx(Transform attachpoint, int rocketSpeedLevel)
    {
        if (attachpoint == null) {
            return;
        }

        FxManager fxManager = FxManager.GetInstance();
        if (fxManager != null) {
            Vector3 offset = new Vector3(0.0f, 0.0f, -1.0f);
            Vector3 fxPos = attachpoint.TransformPoint(offset);

            const float ROCKET_FX_LIFE = 0.35f;

            m_rocketLaunchFx.active = true;
            m_rocketLaunchFx.timeout = Time.time + ROCKET_FX_LIFE;

            GameObject rocketLaunchGlowObj = fxManager.m_rocketLaunchFx_Glow[rocketSpeedLevel];
            m_rocketLaunchFx.glow = fxManager.RequestFx(rocketLaunchGlowObj, fxPos);
            if (m_rocketLaunchFx.glow != null) {
                m_rocketLaunchFx.glow.transform.position = Vector3.zero;
                m_rocketLaunchFx.glow.transform.localPosition = fxPos;
                m_rocketLaunchFx.glow.transform.forward = attachpoint.forward;
                m_rocketLaunchFx.glow.particleEmitter.worldVelocity = m_vehicle.rigidbody.velocity;
            }
        }
    }

    /// <summary>
    /// Spawns beam, sparkles and glow for one shot, each prefab picked by the shooter's railgun
    /// drain level; none is stored, so this class never destroys them.
    /// </summary>
    public void FireRailGun(Vector3 startPosition, Vector3 direction, float length)
    {
        FxManager fxManager = FxManager.GetInstance();
        if (fxManager != null) {
            int leveli = m_carSim.Racer.playerGameData.weaponUpgrades.GetRailgunDrainLevel();

            const float AMT_TO_FULLSIZE = 100.0f;

            GameObject beamObj = fxManager.m_railgunBeam[leveli];
            GameObject beam = fxManager.RequestFx(beamObj, startPosition);
            if (beam != null) {
                beam.transform.localPosition = startPosition;
                beam.transform.forward = direction;
            }

            GameObject sparkleObj = fxManager.m_railgunBeamSparkles[leveli];
            GameObject sparkle = fxManager.RequestFx(sparkleObj, startPosition);
            if (sparkle != null) {
                // Sparkles go 100 units down the normalized beam direction.
                sparkle.transform.localPosition = startPosition + Vector3.Normalize(direction)*AMT_TO_FULLSIZE;
                sparkle.transform.forward = direction;
            }

            GameObject glowObj = fxManager.m_railgunLaunchFxGlow[leveli];
            GameObject glow = fxManager.RequestFx(glowObj, startPosition);
            if (glow != null) {
                glow.transform.localPosition = startPosition;
                glow.transform.forward = direction;
                glow.particleEmitter.worldVelocity = m_vehicle.rigidbody.velocity;
            }
        }
    }

    /// <summary>
    /// Replaces any previous hit effect on this car. Lightning appears only when shooterLevel is
    /// above 0 and is picked by drainLevel, while smoke is picked by slowLevel. Smoke stops
    /// emitting after duration and everything is removed 4 s later, so duration 2 gives smoke until
    /// +2 s and cleanup at +6 s; one spark burst fires right away.
    /// </summary>
    public void RailGunHitFx(float duration, int shooterLevel, int slowLevel, int drainLevel)
    {
        DestroyRailGunHitFx();

        FxManager fxManager = FxManager.GetInstance();
        if (fxManager != null) {
            Vector3 pos = m_vehicle.transform.position;
            Transform bone = OOB.FindBone(m_vehicle.transform, "Root");

            m_railgunHitFx.glow = fxManager.RequestFx(fxManager.m_railgunHitFxGlow, pos);
            if (m_railgunHitFx.glow != null) {
                m_railgunHitFx.glow.transform.parent = bone;
                m_railgunHitFx.glow.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            }

            if (shooterLevel > 0) {
                m_railgunHitFx.lightning = fxManager.RequestPersistentFx(fxManager.m_railgunHitFxLightning[drainLevel]);
                if (m_railgunHitFx.lightning != null) {
                    m_railgunHitFx.lightning.transform.parent = bone;
                    m_railgunHitFx.lightning.transform.forward = bone.forward;
                    m_railgunHitFx.lightning.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                }
            }

            m_railgunHitFx.sparks = fxManager.RequestPersistentFx(fxManager.m_railgunHitFxSparks);
            if (m_railgunHitFx.sparks != null) {
                m_railgunHitFx.sparks.transform.parent = bone;
                m_railgunHitFx.sparks.transform.forward = bone.forward;
                m_railgunHitFx.sparks.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            }

            m_railgunHitFx.sparkle = fxManager.RequestPersistentFx(fxManager.m_railgunHitFxSparkle);
            if (m_railgunHitFx.sparkle != null) {
                m_railgunHitFx.sparkle.transform.parent = bone;
                m_railgunHitFx.sparkle.transform.forward = bone.forward;
                m_railgunHitFx.sparkle.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            }

            m_railgunHitFx.smoke = fxManager.RequestPersistentFx(fxManager.m_railgunHitFxSmoke[slowLevel]);
            if (m_railgunHitFx.smoke != null) {
                m_railgunHitFx.smoke.transform.parent = bone;
                m_railgunHitFx.smoke.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            }

            const float HITFXEXTRATIME = 4.0f;// the glow

            m_railgunHitFx.timeout = Time.time + duration + HITFXEXTRATIME;
            m_railgunHitFx.smokeout = Time.time + duration;
            m_railgunHitFx.active = true;

            m_railgunHitFx.sparkTimer = 0.0f;

            MakeRailgunSparks();
        }
    }

    void DestroyRailGunHitFx()
    {
        if (m_railgunHitFx.glow != null) {
            // The glow comes from RequestFx rather than the persistent pool, so it is destroyed
            // directly instead of through DestroyPersistentFx.
            GameObject.Destroy(m_railgunHitFx.glow);
            m_railgunHitFx.glow = null;
        }

        FxManager fxManager = FxManager.GetInstance();
        if (fxManager != null) {
            if (m_railgunHitFx.lightning != null) {
                fxManager.DestroyPersistentFx(ref m_railgunHitFx.lightning);
            }
            if (m_railgunHitFx.sparks != null) {
                fxManager.DestroyPersistentFx(ref m_railgunHitFx.sparks);
            }
            if (m_railgunHitFx.sparkle != null) {
                fxManager.DestroyPersistentFx(ref m_railgunHitFx.sparkle);
            }
            if (m_railgunHitFx.smoke != null) {
                fxManager.DestroyPersistentFx(ref m_railgunHitFx.smoke);
            }
        }

        m_railgunHitFx.active = false;
    }

    /// <summary>
    /// Bursts 20 to 29 sparks, since Random.Range with int bounds excludes 30, at the rigidbody
    /// position plus centerOfMass plus 1 up, spread between 2 and 5 units.
    /// </summary>
    void MakeRailgunSparks()
    {
        ExplosionFxManager explosionManager = ExplosionFxManager.GetInstance();
        if (explosionManager == null) {
            return;
        }

        float sizeOfKick = 15.0f;
        float sparkFalloff = 2.0f;
        Vector3 sparkPull = Vector3.zero;

        int numSparks = Random.Range(20, 30);
        Vector3 sparkRise = new Vector3(0.0f, 1.0f, 0.0f);
        Vector3 sparkPosition = m_carSim.rigidbody.position + m_carSim.rigidbody.centerOfMass + sparkRise;
        float sparkMinDist = 2.0f;
        float sparkMaxDist = 5.0f;

        explosionManager.CreateSparks(numSparks, sparkPosition, sparkMinDist, sparkMaxDist, sparkPull, sparkFalloff);
    }

    /// <summary>
    /// Three phases keyed on Time.time: before smokeout sparks may fire, from smokeout to timeout
    /// the smoke stops emitting, and after timeout everything goes.
    /// </summary>
    void UpdateRailGunHitFx()
    {
        if (m_railgunHitFx.active) {
            if (Time.time > m_railgunHitFx.timeout) {
                DestroyRailGunHitFx();
            } else if (Time.time > m_railgunHitFx.smokeout) {
                if (m_railgunHitFx.smoke) {
                    m_railgunHitFx.smoke.particleEmitter.emit = false;
                }
            } else {
                m_railgunHitFx.sparkTimer += Time.deltaTime;
                const float SPARKSLEEPTIME = 0.2f;
                // Each 0.2 s of accumulated time is one 30 percent chance of a burst; a 0.5 s
                // frame runs two checks and carries 0.1 s over.
                while (m_railgunHitFx.sparkTimer > SPARKSLEEPTIME) {
                    bool dodge = Random.Range(0.0f, 1.0f) < 0.3f;
                    if (dodge) {
                        // less strict requirement than for fire effects

                        MakeRailgunSparks();
                    }

                    m_railgunHitFx.sparkTimer -= SPARKSLEEPTIME;
                }
            }
        }
    }

    /// <summary>
    /// Reuses the out-of-bounds embers prefab 2 units behind Root, plus a splash that starts with
    /// the vehicle's velocity; every call, active or not, pushes the timeout to 2 s from now.
    /// </summary>
    public void CreateWarpHitFx()
    {
        if (m_warpHitFx.active == false) {
            FxManager fxManager = FxManager.GetInstance();

            Transform root = OOB.FindBone(m_vehicle.transform, "Root");

            m_warpHitFx.embers = fxManager.RequestPersistentFx(fxManager.m_oobEmbers);
            if (m_warpHitFx.embers) {
                m_warpHitFx.embers.transform.parent = root;
                m_warpHitFx.embers.transform.position = Vector3.zero;
                m_warpHitFx.embers.transform.forward = root.forward;
                m_warpHitFx.embers.transform.localPosition = new Vector3(0.0f, 0.0f, -2.0f);
            }

            Vector3 velocity = m_vehicle.rigidbody.velocity;

            m_warpHitFx.splash = fxManager.RequestFx(fxManager.m_warpHitFx, root.position);
            if (m_warpHitFx.splash != null) {
                m_warpHitFx.splash.transform.localPosition = root.position;
                m_warpHitFx.splash.particleEmitter.worldVelocity = velocity;
            }
            m_warpHitFx.active = true;
        }

        const float WARPHITFX_TIME = 2.0f;
        m_warpHitFx.timeout = Time.time + WARPHITFX_TIME;
    }

    void DestroyWarpHitFx()
    {
        FxManager fxManager = FxManager.GetInstance();

        if (fxManager != null)
        {
            if (m_warpHitFx.splash != null)
            {
                GameObject.Destroy(m_warpHitFx.splash);
                m_warpHitFx.splash = null;
            }
            if (m_warpHitFx.embers != null)
            {
                fxManager.DestroyPersistentFx(ref m_warpHitFx.embers);
            }
        }

        m_warpHitFx.active = false;
    }

    void UpdateWarpHitFx()
    {
        if (m_warpHitFx.active) {
            if (Time.time > m_warpHitFx.timeout) {
                DestroyWarpHitFx();
            }
        }
    } 

    /// <summary>
    /// Timer-driven steps for the railgun idle charge, the rocket glow, the delayed warpgun idle
    /// effect and the warp launch, followed by the contrails.
    /// </summary>
    void UpdateIdleFx()
    {
        for (int i = 0; i < 2; i++) {
            if (m_railgunIdleFx[i].deploying) {
                // Charge dots and core start 1 s after CreateRailgunIdleFx; at 1.5 s the side
                // stops being polled and they keep emitting.
                if (Time.time > m_railgunIdleFx[i].deployTime1) {
                    if (m_railgunIdleFx[i].chargeDots) {
                        m_railgunIdleFx[i].chargeDots.particleEmitter.emit = true;
                    }
                    if (m_railgunIdleFx[i].chargeCore) {
                        m_railgunIdleFx[i].chargeCore.particleEmitter.emit = true;
                    }
                }
                if (Time.time > m_railgunIdleFx[i].deployTime2) {
                    m_railgunIdleFx[i].deploying = false;
                }
            }
        }

        if (m_rocketLaunchFx.active) {
            if (Time.time > m_rocketLaunchFx.timeout) {
                if (m_rocketLaunchFx.glow) {
                    GameObject.Destroy(m_rocketLaunchFx.glow);
                    m_rocketLaunchFx.glow = null;
                }

                m_rocketLaunchFx.active = false;
            }
        }

        if (m_warpIdleFx.active) {
            if (m_warpIdleFx.waitingToPlay && Time.time > m_warpIdleFx.timein) {
                FulfillWarpgunIdleFx();
            }
        }

        if (m_warpLaunchFx.active) {
            if (Time.time > m_warpLaunchFx.timeout) {
                DestroyWarpLaunchFx();
            } else {
                CalculateWarpgunFireFxPosition();
            }
        }

        UpdateContrails();
    }

    public void SetOnFire(bool onFire, float duration)
    {
        // Each call with true moves the end time to now plus duration, which extends a running
        // effect; false removes it at once.
        if (onFire) {
            CreateOnFireEffect();
            m_onFireTimeout = Time.time + duration;
        } else {
            DestroyOnFireEffect();
        }
    }

    public void CreateWarpgunIdleFx(GameObject warpgun)
    {
        // Only records the model and a 1 s delay; UpdateIdleFx calls FulfillWarpgunIdleFx once it
        // expires.
        m_warpIdleFx.warpgunModel = warpgun;
        m_warpIdleFx.active = true;
        m_warpIdleFx.timein = Time.time + 1.00f;
        m_warpIdleFx.waitingToPlay = true;
    }

    void FulfillWarpgunIdleFx()
    {
        if (m_warpIdleFx.waitingToPlay == false) {
            return;
        }

        FxManager fxManager = FxManager.GetInstance();
        if (fxManager == null) {
            return;
        }

        if (m_warpIdleFx.warpgunModel == null) {
            return;
        }

        // Without the Lightning_Anchor bone nothing is attached, but waitingToPlay is still
        // cleared below, so there is no retry.
        Transform dipsy = OOB.FindBone(m_warpIdleFx.warpgunModel.transform, "Lightning_Anchor");
        if (dipsy != null) {
            const float LIGHTNING_LENGTH = 0.1f;
            Vector3 toZ = new Vector3(0.0f, 0.0f, LIGHTNING_LENGTH);
            m_warpIdleFx.lightning = fxManager.RequestPersistentFx(fxManager.m_warpgunIdleFxElectricity);
            if (m_warpIdleFx.lightning != null) {
                m_warpIdleFx.lightning.transform.parent = dipsy;
                m_warpIdleFx.lightning.transform.localRotation = Quaternion.identity;
                m_warpIdleFx.lightning.transform.localPosition = toZ;
            }

            m_warpIdleFx.sparks = fxManager.RequestPersistentFx(fxManager.m_warpgunIdleFxSparks);
            if (m_warpIdleFx.sparks != null) {
                m_warpIdleFx.sparks.transform.parent = dipsy;
                m_warpIdleFx.sparks.transform.localRotation = Quaternion.identity;
                m_warpIdleFx.sparks.transform.localPosition = toZ;
            }
        }

        m_warpIdleFx.waitingToPlay = false;
    }

    /// <summary>
    /// Returns the idle lightning and sparks and marks the effect inactive, which also cancels a
    /// pending fulfilment because UpdateIdleFx checks active first.
    /// </summary>
    public void DestroyWarpgunIdleFx()
    {
        FxManager fxManager = FxManager.GetInstance();
        if (fxManager == null) {
            return;
        }

        if (m_warpIdleFx.active) {
            fxManager.DestroyPersistentFx(ref m_warpIdleFx.lightning);
            fxManager.DestroyPersistentFx(ref m_warpIdleFx.sparks);
            m_warpIdleFx.active = false;
        }
    }

    /// <summary>
    /// Sets up one side's idle charge: lightning at location, and dots and core at location offset
    /// by (0, 0.45, -1.8) in bone space, all silent. UpdateIdleFx starts dots and core after 1 s,
    /// while the lightning waits for TurnOnRailgunIdleLightning.
    /// </summary>
    public void CreateRailgunIdleFx(int side, Transform bone, Vector3 location)
    {
        m_railgunIdleFx[side].deploying = true;
        m_railgunIdleFx[side].deployTime1 = Time.time + 1.0f;
        m_railgunIdleFx[side].deployTime2 = Time.time + 1.5f;

        Vector3 offset = new Vector3(0.0f, 0.45f, -1.8f);

        int leveli = m_carSim.Racer.playerGameData.weaponUpgrades.GetRailgunDrainLevel();

        FxManager fxManager = FxManager.GetInstance();
        if (fxManager != null) {
            m_railgunIdleFx[side].lightning = fxManager.RequestPersistentFx(fxManager.m_railgunIdleFxLightning[leveli]);
            if (m_railgunIdleFx[side].lightning != null) {
                m_railgunIdleFx[side].lightning.transform.parent = bone;
                m_railgunIdleFx[side].lightning.transform.localRotation = Quaternion.identity;
                m_railgunIdleFx[side].lightning.transform.localPosition = location;
                m_railgunIdleFx[side].lightning.particleEmitter.emit = false;
            }

            m_railgunIdleFx[side].chargeDots = fxManager.RequestPersistentFx(fxManager.m_railgunIdleFxChargeDots[leveli]);
            if (m_railgunIdleFx[side].chargeDots != null) {
                m_railgunIdleFx[side].chargeDots.transform.parent = bone;
                m_railgunIdleFx[side].chargeDots.transform.localRotation = Quaternion.identity;
                m_railgunIdleFx[side].chargeDots.transform.localPosition = location + offset;
                m_railgunIdleFx[side].chargeDots.particleEmitter.emit = false;
            }

            m_railgunIdleFx[side].chargeCore = fxManager.RequestPersistentFx(fxManager.m_railgunIdleFxChargeCore[leveli]);
            if (m_railgunIdleFx[side].chargeCore != null) {
                m_railgunIdleFx[side].chargeCore.transform.parent = bone;
                m_railgunIdleFx[side].chargeCore.transform.localRotation = Quaternion.identity;
                m_railgunIdleFx[side].chargeCore.transform.localPosition = location + offset;
                m_railgunIdleFx[side].chargeCore.particleEmitter.emit = false;
            }
        }
    }

    public void TurnOnRailgunIdleLightning(int side)
    {
        // the lightning needs to take a bit longer to come up than the
        // racer1's anim charge up, so we're deferring downstream

        if (m_railgunIdleFx[side].lightning != null) {
            m_railgunIdleFx[side].lightning.particleEmitter.emit = true;
        }
    }

    /// <summary>
    /// Lays tire tracks from wheels 2 and 3, 0.5 units ahead of each ground contact along its
    /// forward direction, and stops a track while its wheel is airborne. While fire trails are
    /// active both tire tracks are stopped instead. The ground material falls back to
    /// MAX_GROUND_MATERIALS when there is no GroundFxManager.
    /// </summary>
    void UpdateTireTracks()
    {
        PostFXCameraScript pfxCamera = PostFXCameraScript.GetInstance();

        if (OOB.GetDeviceGfxPerformance() == OOB.DeviceGfxPerformance.Q0_Low_NonRetina) {
            return;
        }
        
        if (m_leavingFireTrails) {
            if (m_tireTracksFx != null) {
                for (int i = 0; i < MAX_AIR_CONTRAILS; i++) {
                    m_tireTracksFx[i].StopTireTracks();
                }
            }
            return;
        }
        if (m_tireTracksFx == null) {
            Debug.Log("Tell Sam that UpdateTireTracks can't run because the fx haven't been set up yet.");
            return;
        }

        for (int i = 0; i < MAX_AIR_CONTRAILS; i++) {
            CarSim.Wheel wheel = GetFireTrackWheel(i);
            bool grounded = wheel.collider.isGrounded;
            GROUND_MATERIAL material = GROUND_MATERIAL.MAX_GROUND_MATERIALS;
            GroundFxManager manager = GroundFxManager.GetInstance();
            if (manager != null) {
                material = wheel.groundMaterial;
            }
            if (m_tireTracksFx[i] != null && wheel != null) {
                if (grounded) {
                    WheelHit hit;
                    if (wheel.collider.GetGroundHit(out hit)) {
                        const float OFFSET_DOWN_TRACK = 0.5f;
                        Vector3 hitPoint = hit.point
                            + hit.forwardDir * OFFSET_DOWN_TRACK
                            + hit.sidewaysDir * 0.0f;
                        m_tireTracksFx[i].AddTireTrack(hitPoint, hit.normal, material);
                    }
                } else {
                    m_tireTracksFx[i].StopTireTracks();
                }
            }

            GameObject racerI = m_vehicle;
            Vector3 racerPos = racerI.transform.position;

            const float OCCLUDERRADIUS = 5.0f;
            // Registers the racer position with a 5-unit radius as this track's occluder.
            m_tireTracksFx[i].SetOccluderPosition(racerPos, OCCLUDERRADIUS);

            m_tireTracksFx[i].UpdateTireTracks();

            bool hideRendering = true;
            if (pfxCamera != null && pfxCamera.GetOOB() == true) {
                hideRendering = false;
            }

            // Passes true unless the post-fx camera exists and its GetOOB returns true.
            m_tireTracksFx[i].AllowRendering(hideRendering);
        }
            
    }

    /// <summary>
    /// Stops the current fire and tire track runs without destroying the holders.
    /// </summary>
    public void JustWentThroughPortal()
    {
        for (int i = 0; i < 2; i++) {
            // we stop the fire tracks cause we just went through a portal
            if (m_fireTracksFx != null) {
                if (m_fireTracksFx[i] != null && m_fireTracksFx[i].m_leavingFiretracks) {
                    m_fireTracksFx[i].StopFireTracks();
                }
            }

            if (m_tireTracksFx != null) {
                if (m_tireTracksFx[i] != null) {
                    m_tireTracksFx[i].StopTireTracks();
                }
            }
        }
    }

    /// <summary>
    /// Returns both sides' railgun idle fx and stops their deploy timers; the warpgun idle effect
    /// is left as it is.
    /// </summary>
    public void StopAllIdleFx()
    {
        FxManager fxManager = FxManager.GetInstance();

        for (int i = 0; i < 2; i++) {
            if (fxManager != null) {
                if (m_railgunIdleFx[i].lightning != null) {
                    fxManager.DestroyPersistentFx(ref m_railgunIdleFx[i].lightning);
                }
                if (m_railgunIdleFx[i].chargeDots != null) {
                    fxManager.DestroyPersistentFx(ref m_railgunIdleFx[i].chargeDots);
                }
                if (m_railgunIdleFx[i].chargeCore != null) {
                    fxManager.DestroyPersistentFx(ref m_railgunIdleFx[i].chargeCore);
                }
            }
            m_railgunIdleFx[i].deploying = false;
        }

        // warpgun stops itself
    }

    /// <summary>
    /// The projector is off when its material or shader is missing or unsupported, at quality level
    /// 0, beyond 100 units, or behind the camera. Otherwise _Fadeout runs through OOB.Smoothstep
    /// from the 75-unit mark to 100; at 87.5 the input is halfway.
    /// </summary>
    void UpdateBlobShadow()
    {
        if (m_blobShadowProjector == null) {
            return;
        }

        FxManager fxManager = FxManager.GetInstance();
        int qualityLevel = QualitySettings.GetQualityLevel();

        if (m_blobShadowMat == null || m_blobShadowMat.shader == null || 
            m_blobShadowMat.shader.isSupported == false || qualityLevel == 0) {
            m_blobShadowProjector.enabled = false;
            return;
        }

        if (m_blobShadowProjector != null && fxManager != null) {
            float dist = fxManager.DistanceToCamera(m_vehicle.transform.position);
            bool shouldDisplay = (dist < BLOB_SHADOW_FADEOUT_DISTANCE &&
                                 (fxManager.IsBehindCamera(m_vehicle.transform.position) == false));

            if (shouldDisplay) {
                m_blobShadowProjector.enabled = true;

                if (m_blobShadowMat != null) {
                    float minFalloffDist = BLOB_SHADOW_FADEOUT_DISTANCE*0.75f;
                    float percentageFadedOut = OOB.Smoothstep(minFalloffDist, BLOB_SHADOW_FADEOUT_DISTANCE, dist);
                    Vector4 vec = new Vector4(percentageFadedOut, percentageFadedOut, percentageFadedOut, 0.0f);
                    m_blobShadowMat.SetVector("_Fadeout", vec);
                }
            } else {
                m_blobShadowProjector.enabled = false;
            }
        }
    }

    /// <summary>
    /// Tears down the effect families and clears m_hasSetupGFX, so the next UpdateCarFX or
    /// RestartRace rebuilds through SetupGFX. The tire tracks are destroyed too and come back only
    /// through SetLocalPlayer.
    /// </summary>
    public void StopAllRacerFx()
    {
        StopAllIdleFx();
        DestroyWarpHitFx();
        DestroyWarpLaunchFx();
        DestroyOnFireEffect();
        DestroyFireTracks();
        DestroyFlamethrowerEffect();
        DestroyRailGunHitFx();

        DestroyExhaustFx();
        DestroyGroundFx();
        DestroyTireSmokeGroundFx();
        DestroyTireTracks();
        DestroyOOBEffect();

        DestroyTireSmokeFx();
        DestroyAirContrails();

        m_hasSetupGFX = false;
    }

    /// <summary>
    /// Per-frame entry point; it needs m_vehicle with a rigidbody and Camera.mainCamera. A standing
    /// car has a zero normalized velocity and so reads as sliding 1. UpdateGroundFx must run before
    /// UpdateIdleFx, whose contrail step reads the grounded count it sets.
    /// </summary>
    public void UpdateCarFX()
    {
        if (!m_hasSetupGFX) {
            SetupGFX();
        }

        Vector3 velocity = m_vehicle.rigidbody.velocity;

        float speed = Vector3.Magnitude(velocity);
        Vector3 forward = m_vehicle.transform.forward;
        float cameraDist = Vector3.Distance(Camera.mainCamera.transform.position, m_vehicle.rigidbody.position);

        float sliding = 1.0f - Vector3.Dot(Vector3.Normalize(velocity), forward);

        UpdateGroundFx(speed, cameraDist);
        UpdateExhaustFx(speed, cameraDist);
        UpdateTireSmoke(sliding, cameraDist);
        UpdateFire(speed);
        UpdateRailGunHitFx();
        UpdateIdleFx();
        UpdateTireTracks();

        UpdateWarpHitFx();
        UpdateBlobShadow();
    }


    public void SetAirContrailColor(Vector4 color)
    {
        // Sent to the material as _ContrailColor on each airborne contrail update.
        m_contrailColor = color;
    }

    public void SetAirContrailSize(float size)
    {
        // Scales both trail widths: a size of 2 gives 1.0 at the start and 0.2 at the end.
        m_contrailSize = size;
    }

    /// <summary>
    /// Destroys both contrail objects; UpdateContrails then returns early until CreateAirContrails
    /// runs again.
    /// </summary>
    public void DestroyAirContrails()
    {
        m_leavingAirContrails = false;

        for (int i=0; i<MAX_AIR_CONTRAILS; i++) {
            if (m_contrails[i].gameObject != null) {
                GameObject.Destroy(m_contrails[i].gameObject);
                m_contrails[i].gameObject = null;
            }
        }
    }

    /// <summary>
    /// Shows the contrails only while no wheel is grounded, switching them on at takeoff and off at
    /// landing. While airborne, the tint alpha is the smallest of three factors: the speed ramp
    /// between AIR_CONTRAIL_SLOW_SPEED and AIR_CONTRAIL_FAST_SPEED, a fade as the flight path
    /// points downward, and the contrail's facing relative to the travel direction.
    /// </summary>
    void UpdateContrails()
    {
        if (m_contrails[0].gameObject == null ||
            m_contrails[1].gameObject == null) {
            return;
        }

        if (m_numWheelsGrounded == 0) {
            bool takenOff = (m_leavingAirContrails == false);
            if (takenOff) {
                for (int i=0; i<MAX_AIR_CONTRAILS; i++) {
                    if (m_contrails[i].gameObject != null) {
                        m_contrails[i].gameObject.active = true;
                    }
                }
            }
            m_leavingAirContrails = true;
        } else {
            bool landed = (m_leavingAirContrails == true);
            if (landed) {
                for (int i=0; i<MAX_AIR_CONTRAILS; i++) {
                    if (m_contrails[i].gameObject != null) {
                        m_contrails[i].gameObject.active = false;
                    }
                }
            }
            m_leavingAirContrails = false;
            return;
        }

        Vector3 velocity = m_vehicle.rigidbody.velocity;
        float speed = velocity.magnitude;

        Vector4 tintColor = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);

        // don't render when we're basically motionless at the start
        const float CONTRAIL_SLOW_START = 0.1f;

        // full-on width when we're going faster than this
        float rateOfWidthGrowth = 1.0f;
        Vector3 yDirection = Vector3.zero;
        if (speed > CONTRAIL_SLOW_START) { // avoid the divide by zero
            yDirection = Vector3.Normalize(velocity);

            // don't render when we're basically going forward but just turnin'
            const float CONTRAIL_TOOCELESTIAL = -0.5f;
            if (yDirection.y < 0.0f) {
                // For downward travel the width factor ramps with the y of the velocity direction
                // between -0.5 and 0; level or rising flight keeps it at 1.
                rateOfWidthGrowth = OOB.Smoothstep(CONTRAIL_TOOCELESTIAL, 0.0f, yDirection.y);
            }            
        }

        // don't render when we're coming up too slow
        float rateOfSlowness = OOB.Smoothstep(AIR_CONTRAIL_SLOW_SPEED, AIR_CONTRAIL_FAST_SPEED, speed);

        for (int i = 0; i < MAX_AIR_CONTRAILS; i++) {
            if (m_contrails[i].gameObject != null) {
                // on a per tire basis

                // how perpendicular is the emit direction to our travel direction
                float rateOfPerpendicular = 0.0f;
                // don't render when we're basically going forward-ish
                if (speed > CONTRAIL_SLOW_START) {
                    Vector3 contrailDirection = m_contrails[i].gameObject.transform.forward;
                    // A near step: (dot + 0.25) * 500 is 0 at a dot of -0.25 and reaches 1 by
                    // -0.248, so a trail vanishes only when it faces more than about 104 degrees
                    // away from the travel direction.
                    rateOfPerpendicular = OOB.saturate((Vector3.Dot(contrailDirection, yDirection) + 0.25f) * 500.0f);
                }

                if (m_contrails[i].trail != null) {
                    m_contrails[i].trail.startWidth = AIR_CONTRAIL_START_WIDTH * m_contrailSize;
                    m_contrails[i].trail.endWidth = AIR_CONTRAIL_END_WIDTH * m_contrailSize;
                }

                tintColor.w = Mathf.Min(Mathf.Min(rateOfWidthGrowth, rateOfSlowness), rateOfPerpendicular);

                // easiest to roll along the travel direction of the wheels
                m_fakeContrailTextureRoll += Time.deltaTime;
                m_fakeContrailTextureRoll %= 1.0f;
                m_contrails[i].gameObject.renderer.material.SetFloat("_TextureRoll", m_fakeContrailTextureRoll);
                m_contrails[i].gameObject.renderer.material.SetVector("_ContrailColor", m_contrailColor);
                m_contrails[i].gameObject.renderer.material.SetVector("_TintColor", tintColor);
            }
        }
    }

    /// <summary>
    /// Instantiates two contrails from FxManager's prefab, parented to the car 2 units behind, 1.25
    /// up and 0.8 to either side, and inactive until UpdateContrails sees the car airborne. Returns
    /// false only when there is no FxManager.
    /// </summary>
    public bool CreateAirContrails()
    {
        FxManager fxManager = FxManager.GetInstance();
        if (fxManager == null) {
            return false;
        }

        for (int i = 0; i < MAX_AIR_CONTRAILS; i++) {
            Vector3 offset;
            Vector3 direction;

            const float TIRE_HEIGHT = 1.25f;
            const float TIRE_FRONT = 1.75f;
            const float TIRE_REAR = -2.00f;
            const float TIRE_LEFT = -0.8f;
            const float TIRE_RIGHT = 0.8f;

            switch(i) {
            case 0:
                // rear right tire
                offset = new Vector3(TIRE_RIGHT, TIRE_HEIGHT, TIRE_REAR);
                direction = new Vector3(0.0f, 0.0f, +1.0f);
                break;
            case 1:
                // rear left tire
                offset = new Vector3(TIRE_LEFT, TIRE_HEIGHT, TIRE_REAR);
                direction = new Vector3(0.0f, 0.0f, +1.0f);
                break;
            case 2:
                // right front tire
                offset = new Vector3(TIRE_RIGHT, TIRE_HEIGHT, TIRE_FRONT);
                direction = new Vector3(0.0f, 0.0f, -1.0f);
                break;
            case 3:
            default:
                // left front tire
                offset = new Vector3(TIRE_LEFT, TIRE_HEIGHT, TIRE_FRONT);
                direction = new Vector3(0.0f, 0.0f, -1.0f);
                break;
            }

            if (fxManager.m_airContrailsPrefab) {
                m_contrails[i].gameObject = Instantiate(fxManager.m_airContrailsPrefab) as GameObject;

                if (m_contrails[i].gameObject != null) {
                    m_contrails[i].gameObject.transform.parent = m_carSim.gameObject.transform;
                    // forward is applied as a world direction at spawn time, even though the
                    // parent is already set.
                    m_contrails[i].gameObject.transform.forward = direction;
                    m_contrails[i].gameObject.transform.localPosition = offset;

                    // start turned off and turn it on later
                    m_contrails[i].gameObject.active = false;

                    m_contrails[i].trail = m_contrails[i].gameObject.GetComponent<TrailRenderer>();
                }
            }
        }

        UpdateContrails();

        return true;
    }
}
