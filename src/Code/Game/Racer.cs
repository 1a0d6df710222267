using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// base class to contain components common to all racers, is in charge of making sure we have a car to drive.
/// Upon instantiation, all we get is the prefab for the body of the car we will be "driving".
/// Upon successful mount to the car, that prefab will have components removed, added and configured to make a racable, drivable car
/// </summary>
public class Racer : MonoBehaviour
{
    public class NetworkId
	{
		/// <summary>
		/// Every field starts empty and the setters turn null into an empty string. ToString,
		/// Equals and IsAI therefore never see null.
		/// </summary>
		public NetworkId()
		{
			PlatformUid = string.Empty;
			Guid = string.Empty;
			BotId = string.Empty;
		}

		public string PlatformUid
		{
			get { return platformUid; }
			set { platformUid = (value == null) ? string.Empty : value; }
		}

		public string Guid
		{
			get { return guid; }
			set { guid = (value == null) ? string.Empty : value; }
		}

		public string BotId
		{
			get { return botId; }
			set { botId = (value == null) ? string.Empty : value; }
		}

		public bool IsAI()
		{
			return !string.IsNullOrEmpty(botId);
		}

		public string ToString()
		{
			if (!string.IsNullOrEmpty(BotId))
			{
				// The bot id is appended only when present. For example, "p_g" for a player and
				// "p_g_b" for a bot.
				return PlatformUid + "_" + Guid + "_" + BotId;				
			}
			return PlatformUid + "_" + Guid;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			NetworkId other = obj as NetworkId;
			if (other == null)
			{
				return false;
			}
			return Equals(other);
		}

		public bool Equals(NetworkId other)
		{
			if (other == null)
			{
				return false;
			}
			return
				PlatformUid == other.PlatformUid &&
				Guid == other.Guid &&
				BotId == other.BotId;
		}

		public override int GetHashCode()
		{
			// Equal ids build the same string, so the hash stays consistent with Equals.
			return ToString().GetHashCode();
		}

		protected string platformUid;		
		protected string guid;
		protected string botId;
	}

    /// <summary>
    /// racer name for UI and scoreboard
    /// </summary>
    protected string _name = string.Empty;
	public string Name
	{
		get
		{
			return _name;
		}
		set
		{
			SetName(value);
		}
	}

    public NetworkId networkId = new NetworkId();

	/// <summary>
	/// The player id is a unqie identifier. It is used when a RPC is issued realting to an event in the game.
	/// </summary>
	public int networkPlayerId = -1;

	/// <summary>
    /// Retrieve the current position of this car and store it in the parameter
    /// </summary>
    /// <param name="position"> Stores the current position of this vehicle</param>
    /// <returns>True if the position was valid and false if the position was not valid</returns>
    public bool GetVehiclePosition(out Vector3 position)
    {
        position = Vector3.zero;

        // With no vehicle transform, this returns false and leaves the position at zero.
        if (Transform)
        {
            position = Transform.position;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The spline this racer currently resides on
    /// </summary>
    public virtual Spline raceSpline
    {
        get
        {
            return _raceSpline;
        }
        set
        {
            _raceSpline = value;
        }
    }

    /// <summary>
    /// The vehicle this racer drives; setting it caches the vehicle's transform and rigidbody
    /// </summary>
    public VehicleInstance VehicleInstance
    {
        get
        {
            return _VehicleInstance;
        }
        set
        {
            _VehicleInstance = value;
            // The transform and rigidbody are cached here for Update and FixedUpdate. Clearing the
            // vehicle also resets the published pose, so old values are not read.
            if (_VehicleInstance != null && _VehicleInstance.Vehicle != null)
            {
                Transform = _VehicleInstance.Vehicle.transform;
                RigidBody = _VehicleInstance.Vehicle.rigidbody;
            }
            else
            {
                Transform = null;
                RigidBody = null;
                Position = Vector3.zero;
                Direction = Vector3.forward;
                Velocity = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Distance traveled since the last checkpoint on the previous spline, never negative
    /// </summary>
    public float distSinceLastCheckpointOnPrevSpline
    {
        get
        {
            return _distSinceLastCheckpointOnPrevSpline;
        }
        set
        {
            // Negative distances are stored as 0.
            if (value < 0.0f)
            {
                _distSinceLastCheckpointOnPrevSpline = 0.0f;
            }
            else
            {
                _distSinceLastCheckpointOnPrevSpline = value;
            }
        }
    }

	/// <summary>
	/// Is this instance of Racer representing a host-owned racer?
	/// </summary>
	/// <returns>Whether or not this racer is owned by the host</returns>
	public bool IsHostOwned()
	{
		return NetworkManager.Instance.IsHostGuid(networkId.Guid);
	}
    /// <summary>
    /// Determine whether or not a vehicle is a remote racer (a racer driven by a remote player) or attached to a local racer (which can be a Player or an AI)
    /// </summary>
    /// <returns> true if this racer is remote, false if this racer is local</returns>
    public virtual bool IsRemote()
    {
        // by default we don't think this is a remote racer
        return false;
    }

    /// <summary>
    /// Determine whether or not a vehicle is attached to a local player
    /// </summary>
    /// <returns> true if this racer is a local player, false otherwise</returns>
    public virtual bool IsLocalPlayer()
    {
        // By default we don't think this is a local player
        return false;
    }
    /// <summary>
    /// Determines whether or not a vehicle is attached to a Remote player
    /// </summary>
    /// <returns>true if this racer is a remote player, false otherwise</returns>
    public virtual bool IsRemotePlayer()
    {
        // By default we don't think this is a remote player
        return false;
    }

    /// <summary>
    /// Determine whether or not a vehicle is attached to a local AI
    /// </summary>
    /// <returns> true if this racer is an AI, false otherwise</returns>
    public virtual bool IsAI()
    {
        // By default we don't think this is a local AI
        return false;
    }

	/// <summary>
	/// Determines whether or not this racer is AI or Player.
	/// </summary>
	/// <returns>true if this racer is a player, false otherwise</returns>
	public virtual bool IsPlayer()
	{
		// By default, anything that is not AI counts as a player, including remote racers, unless
		// a subclass overrides this.
		return !IsAI();
	}

    /// <summary>
    /// This Unity function is called only once, when the script is being loaded. So we do all our initialization here
    /// </summary>
    protected virtual void Awake()
    {
        // Inputs are a ScriptableObject created per racer, so racers never share input state.
        VehicleInputs = ScriptableObject.CreateInstance(typeof(VehicleInput)) as VehicleInput;

        // The initial capacity of 12 only avoids regrowing the list.
        closestRacers = new List<RacerDistancePair>(12);

        comboSystem = new AirCombo();

        positionRecord = new RaceRecorder.RecordDataRace();
    }

	/// <summary>
	/// Removes this racer's portal copies, which live under their own parent and not under the
	/// racer.
	/// </summary>
	protected virtual void Destroy()
	{
		// lets get rid of that shortcut portal parent we created
		if( shortcutPortalParent )
		{
			Destroy(shortcutPortalParent);
		}
	}

    /// <summary>
    /// Search through the level and find all the PortalShorcut objects and store them
	/// Give me back the shortcut portals that I've just spawned.
    /// </summary>
    public virtual void FindAllShortcutPortals()
    {
    }

    /// <summary>
    /// make the interal list of shortcut gameobjects
    /// </summary>
    public void FillInAllShortcutPortals()
    {
        PortalShortcut[] allPortalsInLevel = FindObjectsOfType(typeof(PortalShortcut)) as PortalShortcut[];
        // AI racers get private copies of every level portal, parented under one object per AI.
        // Opening or destroying a copy then affects only that AI. Players share the level's own
        // portal objects.
        m_dynamicPortalList = new List<DynamicPortalClass>(allPortalsInLevel.Length);
        if (allPortalsInLevel != null)
        {
            if (allPortalsInLevel.Length > 0)
            {
                // Racers that are neither RacerPlayer nor RacerAI end up with an empty list.
                if (this is RacerAI)
                {
                    shortcutPortalParent = new GameObject();
                    shortcutPortalParent.name = Name + " shortcut portal";                    
                }
                for (int i = 0; i < allPortalsInLevel.Length; ++i)
                {
                    if (this is RacerPlayer)
                    {                        
                        DynamicPortalClass newPortal = new DynamicPortalClass();
                        newPortal.portal = allPortalsInLevel[i].gameObject;
                        newPortal.opened = false;
                        m_dynamicPortalList.Add(newPortal);
                    }
                    else if(this is RacerAI)
                    {
                        // he's a AI, we can't have all racers opening all the same portals
                        // so we gotta make copies.
                        DynamicPortalClass newPortal = new DynamicPortalClass();
                        newPortal.portal = new GameObject();
                        newPortal.portal.name = "shortcutPortal" + i;
                        newPortal.portal.transform.parent = shortcutPortalParent.transform;
                        newPortal.portal.transform.position = allPortalsInLevel[i].gameObject.transform.position;
                        newPortal.portal.transform.rotation = allPortalsInLevel[i].gameObject.transform.rotation;
                        newPortal.portal.AddComponent<PortalShortcut>();
                        PortalShortcut newPortalShortcut = newPortal.portal.GetComponent<PortalShortcut>();
                        newPortalShortcut.DeepCopy(allPortalsInLevel[i].gameObject.GetComponent<PortalShortcut>());
                        newPortal.portal.AddComponent<BoxCollider>();
                        newPortal.portal.GetComponent<BoxCollider>().size = allPortalsInLevel[i].gameObject.GetComponent<BoxCollider>().size;
                        newPortal.portal.GetComponent<BoxCollider>().center = allPortalsInLevel[i].gameObject.GetComponent<BoxCollider>().center;
                        newPortal.opened = false;
                        // Copies start inactive and are switched on when the AI comes within
                        // PORTAL_ROCK_OPEN_DIST.
                        newPortal.portal.active = false;
                        m_dynamicPortalList.Add(newPortal);                        
                    }
                }
            }
        }
    }
    /// <summary>
    /// Update the internal state of this racer based on what's going on out in the world, should really only be used
    /// if the VehicleInstance is instantiated
    /// </summary>
    protected virtual void Update()
    {
        // Cached pose and spline values are refreshed only when a vehicle exists.
        if (this.VehicleInstance != null && this.VehicleInstance.Vehicle != null)
        {
			// While this flag is set, the cached pose, spline and game data are left untouched.
			// The sync and recording calls below still run.
			if( updateAfterTeleport )
				return;

            Position = Transform.position;
            Direction = Transform.forward;
            Velocity = RigidBody.velocity;
            damage = this.VehicleInstance.damage;

            if (raceSpline)
            {
                CalculateRaceSplineTandU(Position, out raceSplineT, out raceSplineU);

                distToNextCheckpoint = Vector3.Distance(Position, posOfNextCheckpoint);
            }

            if (playerGameData)
            {
                playerGameData.abilityPoints.speed = Velocity.magnitude;
                UpdateAirborneState();
            }

			//Check and make sure the networkview is owned by the LocalPlayer
			if (unreliableNetworkView != null && IsLocalPlayer() && NetworkManager.IsConnected() && !unreliableNetworkView.isMine)
			{
				// Houston we have a problem..
				print("OK this is bad? LocalPlayer's networkView does not belong to him. Owner playerId = " + unreliableNetworkView.owner);
			}

		}

        // These run even without a vehicle. Each one returns early when it has no rigidbody or is
        // remote.
        UpdateLocalReliableSyncData();
        UpdateLocalUnreliableSyncData();
        UpdateLocalPositionRecording();

        if (comboSystem != null)
        {
            comboSystem.UpdatePoints();
        }
    }

    /// <summary>
    /// Calculate where on the spline we are. Note that we are trying to be semi-efficient here by passing in the original position
    /// to the GetClosestPoint function.  We will search on a larger area of the spline to make sure we haven't gotten off track.
    /// </summary>
    /// <param name="position"> position of the racer</param>
    /// <param name="splineT"> T value on the spline to the closest point</param>
    /// <param name="splineU">  offset from the spline, positive is to the right, negative is to the left</param>
    public void CalculateRaceSplineTandU(Vector3 position, out float splineT, out float splineU)
    {
        float previousSplineT;
        // The search radius grows with the distance covered in a frame. For example, 30 m/s with a
        // 0.02 s step gives 0.5 + 1.2 = 1.7.
        float searchSphereRadius = 0.5f + Velocity.magnitude * Time.deltaTime * 2.0f;
        raceSpline.GetClosestPoint(Position, searchSphereRadius, PORTAL_ROCK_OPEN_DIST, out previousSplineT);
        splineT = previousSplineT;        
        // Rotating forward yields a unit direction. The cross product's magnitude is therefore the
        // perpendicular distance from the spline, and the sign of y picks the side.
        Vector3 splineDirection = raceSpline.GetOrientationOnSpline(splineT) * Vector3.forward;
        Vector3 splinePoint = raceSpline.GetPositionOnSpline(splineT);
        Vector3 vectorTowardsSpline = (splinePoint - Position);
        Vector3 cross = Vector3.Cross(vectorTowardsSpline, splineDirection);

        if(cross.y > 0)
            splineU = cross.magnitude;
        else
            splineU = -cross.magnitude;        
    }

    /// <summary>
    /// This is where we do all of our physics computations for our car. In a remote car, we use what is passed to us from the host
    /// to determine how we should act
    /// </summary>
    protected virtual void FixedUpdate()
    {
        if (this.VehicleInstance != null && this.VehicleInstance.Vehicle != null)
        {
			// Only remote racers are corrected here. Local players and AI drive their own physics
			// and only publish their state in Update.
			if (!IsRemote())
				return;

			// While sync is ignored, the timestamp is cleared so nothing below runs. A later
			// packet sets it again.
			if (unreliableSyncData.ignoreSync)
			{
				unreliableSyncData.timestamp = null;
			}

			if (unreliableSyncData.timestamp != null)
            {
                // Seconds since the packet was sent, measured against the clamped timestamp, not
                // the raw one.
                float timeSince = (float)(Network.time - unreliableSyncData.timestamp);
                // A packet keeps steering the car for up to ExtrapolationTime seconds. A packet
                // that arrives later than that is still applied once, because it was never applied
                // at all.
                if (timeSince <= ExtrapolationTime || !unreliableSyncData.hasBeenApplied)
                {
                    if (!unreliableSyncData.hasBeenApplied)
                    {
                        DebugPrint1("Applying packet " + unreliableSyncData.packetCount + " (ping=" + timeSince + ")");
                        if (debugPrintLevel >= 1)
                        {
                            DebugPrint1("packet " + unreliableSyncData.packetCount + " speed=" + unreliableSyncData.velocity.magnitude);
                        }

                        // Rotation and both velocities are snapped only on the first fixed step
                        // after a packet arrives. On later steps only the position is corrected.
                        RigidBody.rotation = unreliableSyncData.rot;
                        RigidBody.velocity = unreliableSyncData.velocity;
                        RigidBody.angularVelocity = unreliableSyncData.angularVelocity;
                        if (timeSince >= ExtrapolationTime)
                        {
                            // Rate-limited so this warning appears at most once every 5 seconds of
                            // network time.
                            if (unreliableSyncData.lastOldPacketWarning == null || Network.time - unreliableSyncData.lastOldPacketWarning.Value > 5.0)
                            {
                                DebugWarning("Applying OLD packet " + unreliableSyncData.packetCount + " since it was never applied...");
                                DebugPrint("old packet's timeSince=" + timeSince + ((unreliableSyncData.timestamp == unreliableSyncData.rawTimestamp) ? " WAS NOT CLAMPED" : " WAS CLAMPED"));
                                unreliableSyncData.lastOldPacketWarning = Network.time;
                            }
                            // Clamped so a late packet is never extrapolated further than
                            // ExtrapolationTime.
                            timeSince = ExtrapolationTime;
                        }
                    }

                    Vector3 extraPos = unreliableSyncData.pos;

                    // Linear extrapolation from the sent position. For example, pos (0,0,0),
                    // velocity (10,0,0) and timeSince 0.2 give (2,0,0).
                    extraPos += unreliableSyncData.velocity * timeSince;

                    Vector3 error = extraPos - RigidBody.position;

                    // The thresholds below are compared squared, so no square root is needed. The
                    // magnitude is kept only for the log lines.
                    float errorSqMag = error.sqrMagnitude;
                    float errorMag = error.magnitude;

                    bool applied = false;
                    // This is positive when the predicted position lies ahead of the car. The
                    // result only feeds the debug output.
                    float inFront = Vector3.Dot(VehicleInstance.Vehicle.transform.forward, error);
                    if (inFront >= 0)
                    {
                        applied = true;
                    }

                    // Past TeleportDist (20 by default) the car snaps to the received position
                    // itself, not the extrapolated one.
                    if (errorSqMag >= TeleportDist * TeleportDist)
                    {
						if( !disablePositionTeleports )
						{
							DebugPrint1("Remote car is way off from predicted position.. teleporting " + errorMag + " meters (timeSince=" + timeSince + ")");
							RigidBody.position = unreliableSyncData.pos;
						}
                    }
                    else if (errorSqMag <= CloseEnoughDist * CloseEnoughDist)
                    {
                        DebugPrint2("Close enough, car is " + errorMag + " meters off (timeSince=" + timeSince + ")");
                    }
                    else if (RigidBody.velocity.sqrMagnitude <= SittingStillSpeed * SittingStillSpeed)
                    {
                        DebugPrint1("Remote car is sitting still.. teleporting " + errorMag + " meters (timeSince=" + timeSince + ")");
                        RigidBody.position = unreliableSyncData.pos;
                    }
					else if( !disablePositionCorrection )
                    {
                        // t ramps from 0 for a brand-new packet to 1 once timeSince reaches
                        // ExtrapolationTime. For example, ExtrapolationTime 0.5 and timeSince 0.25
                        // give t = 0.5.
                        float t = 1.0f - Mathf.Max(0, ExtrapolationTime - timeSince) / ExtrapolationTime;
                        Vector3 force = error * (RigidBody.mass * t);

                        DebugPrint1("packet " + unreliableSyncData.packetCount
                                    + " timeSince=" + timeSince + ", " + "t=" + t
                                    + " applying force of " + force + " distance=" + errorMag + " inFront=" + applied
                                    + " speed=" + RigidBody.velocity.magnitude);
                        // VelocityChange ignores mass, so each step adds error * mass * t directly
                        // to the velocity. For example, a 2 m error, mass 1 and t 0.5 add 1 m/s
                        // toward the target.
                        RigidBody.AddForce(force, ForceMode.VelocityChange);
                    }
                }
                else if (unreliableSyncData.lastOldPacketWarning == null || Network.time - unreliableSyncData.lastOldPacketWarning.Value > 5.0)
                {
                    DebugWarning("packet " + unreliableSyncData.packetCount + " is too old, timeSince = " + timeSince);
                    unreliableSyncData.lastOldPacketWarning = Network.time;
                }

                // Set after every step that processed the packet, so the one-time snap above never
                // repeats for the same packet.
                unreliableSyncData.hasBeenApplied = true;
            }
        }
    }








    /// <summary>
    /// Call this to reset any visual/physics statistics for your racer (resets back to no damage, back to prior race level, and teleports them back to the
    /// spline they were on
    /// </summary>
    public virtual void Reset()
    {
		// lets get rid of that shortcut portal parent we created
		if( shortcutPortalParent )
		{
			Destroy(shortcutPortalParent);
		}

        // reset our distance traveled per some checkpoint
        distSinceLastCheckpointOnPrevSpline = 0.0f;
        tOfLastCheckpoint = 0.0f;

        //reset all ability points
        playerGameData.abilityPoints.reset();

        if (this.VehicleInstance != null && this.VehicleInstance.Vehicle != null)
        {
            CarSim sim = this.VehicleInstance.Vehicle.GetComponent<CarSim>();
            if (sim)
            {
                sim.Reset();
            }
        }

        // RaceLogic is reacquired on each reset rather than kept from an earlier race.
        raceLogic = RaceLogic.Instance;
        reliableSyncData.Reset();

        raceSplineT = 0.0f;
        raceSplineU = 0.0f;
    }

    /// <summary>
    /// Close every opened portal and destroy its dynamic portal object.
    /// </summary>
    public void DeactivateAllPortals()
    {
        // this is to get rid of the hackish way that we re-run the level by rewinding don't want to 
        // deactivate lights on second runthrough
        if (m_dynamicPortalList == null) return;
        DynamicPortalClass portalToClose;
        // Only opened portals whose spawned portal still exists are closed. The others keep their
        // opened flag.
        for(int i = 0; i < m_dynamicPortalList.Count; ++i)
        {
            if(m_dynamicPortalList[i].opened == true)
            {
                portalToClose = m_dynamicPortalList[i];
                if (portalToClose.portalScript && portalToClose.portalScript.gameObject)
                {
                    portalToClose.portalScript.CleanUpShortcutPortal(this);
                    Destroy(portalToClose.portalScript.gameObject);
                    portalToClose.opened = false;
					// AI copies are hidden again, so they can reopen when the AI comes back in
					// range.
					if(this is RacerAI && portalToClose.portal != null)
					{
						portalToClose.portal.active = false;
					}
                }
            }
        }
    }

    /// <summary>
    /// This function activates the texture scrolling on portals that are close enough
    /// </summary>
    /// <param name="sim"></param>
    public void UpdateOutOfBounds(CarSim sim)
    {
            ActivateAllPortalsNearLocation(sim);
    }

    /// <summary>
    /// resets all the input data to the car through VehcileInputs
    /// </summary>
    protected void ResetVehicleInputs()
    {
        VehicleInputs.Reset();
        DebugOutAccel = 0.0f;
        DebugOutBrake = 0.0f;
        DebugOutSteering = 0.0f;
    }

    // ==============================================================================================================================

    #region network

    private void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        // Both network views report to this component. The view in the message picks the handler.
        if (info.networkView == unreliableNetworkView)
        {
            OnSerializeNetworkViewUnreliable(stream, info);
        }
        else if (info.networkView == reliableNetworkView)
        {
            OnSerializeNetworkViewReliable(stream, info);
        }
    }

    private void UpdateLocalUnreliableSyncData()
    {
        if (RaceLogic.Instance == null)
        {
            // Once set here, ignoreSync is cleared only by UnreliableSyncData.Reset. Outgoing
            // packets stay suppressed until then.
            unreliableSyncData.ignoreSync = true;
        }

        if (IsRemote())
        {
            return;
        }

        if (!RigidBody)
        {
            return;
        }

        // The locally simulated state is copied so OnSerializeNetworkViewUnreliable can send it.
        unreliableSyncData.pos = RigidBody.position;
        unreliableSyncData.velocity = RigidBody.velocity;
        unreliableSyncData.rot = RigidBody.rotation;
        unreliableSyncData.angularVelocity = RigidBody.angularVelocity;
    }

    private void UpdateLocalPositionRecording()
    {
        RaceLogic raceLogicInstance = RaceLogic.Instance;
        if (raceLogicInstance == null)
        {
            return;
        }

        if (IsRemote())
        {
            return;
        }

        if (!RigidBody)
        {
            return;
        }

        if (raceLogicInstance.currentState == RACESTATE.MAINRACELOOP)
        {
            // Round down the last recorded time and racetimer
            int lastTime = Mathf.FloorToInt(positionRecordLastRecordedTime);
            int curTime = Mathf.FloorToInt(raceLogicInstance.raceTimer);

            //If the counters have both been incremented then record the current time
            if (curTime > lastTime)
            {
                RaceRecorder.RecordDataPoint dataPoint = new RaceRecorder.RecordDataPoint();
                dataPoint.Set(RigidBody, raceLogicInstance.raceTimer);
                positionRecord.Add(dataPoint);
                positionRecordLastRecordedTime = raceLogicInstance.raceTimer;
            }
        }
    }

    private void OnSerializeNetworkViewUnreliable(BitStream stream, NetworkMessageInfo info)
    {
        if (!RigidBody)
        {
            return;
        }

        if (stream.isWriting)
        {
            if (unreliableSyncData.ignoreSync)
            {
                return;
            }

            // The write order here (position, rotation, velocity, angular velocity, packet count,
            // inputs) must match the read branch exactly.
            stream.Serialize(ref unreliableSyncData.pos);            
            NetworkSerialization.SerializeUnitQuaternion(stream, unreliableSyncData.rot);
            NetworkSerialization.SerializeVector3(stream, ref unreliableSyncData.velocity);
            NetworkSerialization.SerializeVector3(stream, ref unreliableSyncData.angularVelocity);

            // Only the owner of the view advances the counter. Receivers learn its value from the
            // stream.
            if (info.networkView.isMine)
            {
                unreliableSyncData.packetCount++;
            }

            stream.Serialize(ref unreliableSyncData.packetCount);

            VehicleInputs.Serialize(stream);
        }
        else
        {
            if (!IsRemote())
            {
                // This is bad. Something is wrong with Unity.
                Logger.AddMessage("WTF? Receiving a message about the local player?", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
            }

            // Ordering uses the raw timestamp, so clamping cannot make a packet look newer or
            // older than it is.
            if (unreliableSyncData.rawTimestamp != null && unreliableSyncData.rawTimestamp > info.timestamp)
            {
                DebugWarning("discarding out of order unreliable sync data -- timestamp older than last received");
                DebugPrint("out of order packet timestamp " + info.timestamp + " is older than " + unreliableSyncData.rawTimestamp);

                unreliableSyncData.consecutiveOutOfOrderCount++;

                // After more than 15 rejections in a row (the 16th), the packet is accepted
                // anyway. This way a receiver never stays stuck discarding everything once the
                // sender's timestamps have moved backwards.
                if (unreliableSyncData.consecutiveOutOfOrderCount > 15)
                {
                    NetworkManager.Instance.LogSyncedFailmark("Received " + unreliableSyncData.consecutiveOutOfOrderCount + " out of order messages in a row. Something bad is going on. Let's allow this one in.", false);
                }
                else
                {
                    return;
                }
            }

            unreliableSyncData.consecutiveOutOfOrderCount = 0;

            stream.Serialize(ref unreliableSyncData.pos);            
            NetworkSerialization.DeserializeUnitQuaternion(stream, out unreliableSyncData.rot);
            NetworkSerialization.DeserializeVector3(stream, out unreliableSyncData.velocity);
            NetworkSerialization.DeserializeVector3(stream, out unreliableSyncData.angularVelocity);

            int oldPacketCount = unreliableSyncData.packetCount;
            stream.Serialize(ref unreliableSyncData.packetCount);
            // The fields above are overwritten on every read. Only a changed packet count counts
            // as a new packet for timing and for FixedUpdate.
            if (oldPacketCount != unreliableSyncData.packetCount)
            {
                if (NetworkManager.IsServer() || IsHostOwned())
                {
                    // A previous count of 0 means this is the first packet, so no gap is computed.
                    // For example, old 7 and new 10 log packets 8 and 9, a gap of 2.
                    if (oldPacketCount != 0 && oldPacketCount + 1 != unreliableSyncData.packetCount)
                    {
                        int packetsDropped = unreliableSyncData.packetCount - (oldPacketCount + 1);
                        unreliableSyncData.packetsDropped += packetsDropped;
                        Logger.AddMessage("Dropped " + packetsDropped + " packets for " + Name + ":" + (oldPacketCount + 1) + " through " + (unreliableSyncData.packetCount - 1), Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
                    }
                }

                // When two packets land in the same frame, the earlier one's sample is removed, so
                // the averager holds one sample per frame.
                if (unreliableSyncData.frameCountOfLastPacket == Time.frameCount)
                {
                    unreliableSyncData.timeSinceAverager.RemoveLastValue();
                }

                unreliableSyncData.packetsReceived++;

                unreliableSyncData.rawTimestamp = info.timestamp;
                unreliableSyncData.timestamp = NetworkManager.ClampTimestamp(info.timestamp, proxyConnection);
                unreliableSyncData.timeSinceAverager.AddValue(Network.time - unreliableSyncData.timestamp.Value);
                // Signals FixedUpdate to apply this packet once, even if it turns out to be late.
                unreliableSyncData.hasBeenApplied = false;

                unreliableSyncData.frameCountOfLastPacket = Time.frameCount;
            }

            VehicleInputs.Deserialize(stream);
        }
    }

    protected virtual void UpdateLocalReliableSyncData()
    {
        if (IsRemote())
        {
            return;
        }

        reliableSyncData.joinedLate = NetworkManager.Instance.joinedLate;

        // Signal to race start booster
        reliableSyncData.raceStartBoosting = (raceStartBoostTime > 0.0f);

        int index = -1;
        if (raceLogic)
        {
            reliableSyncData.raceState = raceLogic.currentState;

            // Linear search for this racer's entry. When it is not found, only the race state and
            // spline index are published.
            for (int i = 0; i < raceLogic.racerListData.Length; i++)
            {
                if (raceLogic.racerListData[i].racer == this)
                {
                    index = i;
                    break;
                }
            }

            reliableSyncData.raceSplineIndex = raceLogic.splines.FindSplineIndex(raceSpline);

            if (index >= 0)
            {
                reliableSyncData.raceCheckpoint = raceLogic.racerListData[index].currentCheckpoint;
                reliableSyncData.raceLap = raceLogic.racerListData[index].lapCounter;
                reliableSyncData.raceFinished = raceLogic.racerListData[index].finished;
                reliableSyncData.raceFinishTime = raceLogic.racerListData[index].finishTime;
				reliableSyncData.currentPowerup = (int) VehicleInstance.currentPowerUp;
				reliableSyncData.powerupLevel = _VehicleInstance.nPowerUpLevel;

                // Player stats are published only until the racer finishes, so they hold their
                // last values afterwards.
                if (this is RacerPlayer && !reliableSyncData.raceFinished)
                {
                    RacerPlayer player = this as RacerPlayer;
                    reliableSyncData.weaponHits = player.numberOfPowerupHits;
                    reliableSyncData.airPoints = (int) (playerGameData.abilityPoints.raceAirPoints + playerGameData.abilityPoints.raceFlipPoints + playerGameData.abilityPoints.raceSpinPoints + playerGameData.abilityPoints.raceRollPoints);
                    reliableSyncData.portalsTaken = player.numberOfPortalPowerupsTaken + player.numberOfShortcutPortalsUsed;
                }
            }
        }
    }

    private void OnSerializeNetworkViewReliable(BitStream stream, NetworkMessageInfo info)
    {
        if (stream.isWriting)
        {
            // These checks only log errors. The value is still sent, truncated to a single byte
            // below.
            if (reliableSyncData.raceSplineIndex < sbyte.MinValue || reliableSyncData.raceSplineIndex > sbyte.MaxValue)
            {
                Debug.LogError("value of raceSplineIndex (" + reliableSyncData.raceSplineIndex + ") is out of range for an sbyte!");
            }

            if (reliableSyncData.raceCheckpoint < 0 || reliableSyncData.raceCheckpoint > 255)
            {
                Debug.LogError("value of raceCheckpoint (" + reliableSyncData.raceCheckpoint + ") is out of range for an byte!");
            }

            if (reliableSyncData.raceLap < 0 || reliableSyncData.raceLap > 255)
            {
                Debug.LogError("value of raceLap (" + reliableSyncData.raceLap + ") is out of range for an byte!");
            }

            if (reliableSyncData.nextRaceVote < sbyte.MinValue || reliableSyncData.nextRaceVote > sbyte.MaxValue)
            {
                Debug.LogError("value of nextRaceVote (" + reliableSyncData.nextRaceVote + ") is out of range for an sbyte!");
            }

            if ((int) reliableSyncData.raceState < byte.MinValue || (int) reliableSyncData.raceState > byte.MaxValue)
            {
                Debug.LogError("value of raceState (" + reliableSyncData.raceState + ") is out of range for a byte!");
            }
        }

        // While reading, these are placeholders that the stream overwrites. While writing, values
        // pass through sbyte or byte, so out-of-range values wrap. A raceSplineIndex of -1 goes
        // through sbyte, so it reads back as -1.
        char raceSplineIndex = (char) (sbyte) ((stream.isReading) ? -1 : reliableSyncData.raceSplineIndex);
        char raceCheckpoint = (char) ((stream.isReading) ? 0 : reliableSyncData.raceCheckpoint);
        char raceLap = (char) ((stream.isReading) ? 0 : reliableSyncData.raceLap);
        char nextRaceVote = (char) (sbyte) ((stream.isReading) ? 0 : reliableSyncData.nextRaceVote);
        char raceState = (char) (byte) ((stream.isReading) ? 0 : (int) reliableSyncData.raceState);

        // The reliable fields are read and written in this same order on both ends. Any change
        // must be made to both at once.
        stream.Serialize(ref reliableSyncData.readyToRace);
        stream.Serialize(ref reliableSyncData.raceSeed);
        stream.Serialize(ref reliableSyncData.joinedLate);
        stream.Serialize(ref reliableSyncData.raceStartBoosting);
        stream.Serialize(ref reliableSyncData.raceFinished);
        stream.Serialize(ref reliableSyncData.raceFinishTime);
        stream.Serialize(ref reliableSyncData.startGridPosition);
        stream.Serialize(ref reliableSyncData.currentPowerup);
        stream.Serialize(ref reliableSyncData.powerupLevel);
        stream.Serialize(ref reliableSyncData.ticketsNeeded);

        stream.Serialize(ref raceSplineIndex);
        stream.Serialize(ref raceCheckpoint);
        stream.Serialize(ref raceLap);
        stream.Serialize(ref nextRaceVote);
        stream.Serialize(ref raceState);

        if (stream.isReading)
        {
            reliableSyncData.receivedData = true;

            // The casts back to sbyte restore negative values such as -1 for the spline index and
            // the vote.
            reliableSyncData.raceSplineIndex = (sbyte) raceSplineIndex;
            reliableSyncData.raceCheckpoint = raceCheckpoint;
            reliableSyncData.raceLap = raceLap;
            reliableSyncData.nextRaceVote = (sbyte) nextRaceVote;
            reliableSyncData.raceState = (RACESTATE) raceState;
        }
    }

    #endregion

    private void SetName(string name)
    {
        if (name == null)
        {
            Debug.LogError("Setting racer's Name to null is not allowed. Substituting an empty string.");
            _name = string.Empty;
        }
        else
        {
            _name = name;
        }
    }

    [RPC]
    private void SetStartGridPosition(string rpcAckId, int startGridPosition)
    {
        print("SetStartGridPosition: " + Name + "=" + startGridPosition);
        // The value is stored before acknowledging, so the sender only sees the ack once the
        // position is set.
        reliableSyncData.startGridPosition = startGridPosition;
        NetworkManager.Instance.rpcSender.SendAck(rpcAckId);
    }

    public void ActivateAllPortalsNearLocation(CarSim sim)
    {
        float distToTargetPortal;
        for(int i = 0; i < m_dynamicPortalList.Count; ++i)
        {
            distToTargetPortal = Vector3.Distance(sim.Racer.Position, m_dynamicPortalList[i].portal.transform.position);
            // Opens each portal within 100 units that is not already open. The opened flag stops a
            // second portal spawning for the same entry.
            if(distToTargetPortal < PORTAL_ROCK_OPEN_DIST && m_dynamicPortalList[i].opened == false)
            {
                // we are inside the bounds rock on
                // ok for AI's this is going to make sure that we have unqieu pointers to all the portals and they aren't sharing.
                m_dynamicPortalList[i].portal.active = true;
                ActivatePortal(sim, m_dynamicPortalList[i]);
            }
        }
    }

    private void ActivatePortal(CarSim sim, DynamicPortalClass portalToOpen)
    {
        PortalShortcut portalShortcutScript = portalToOpen.portal.GetComponent<PortalShortcut>();
        if (portalShortcutScript)
        {
            // ok we are close to the bounding volume for player one with a portal whose destination is stored in the text file found by its current name
            Quaternion rot; // we are gonna spawn the portal pointing our way
            rot = new Quaternion();
            // The spawned portal faces the racer that opened it.
            rot.SetLookRotation(sim.Racer.Position - portalToOpen.portal.transform.position);

            String path = "portal/PortalDynamicSteam";
            GameObject portalPrefab = Instantiate(SystemAssets.Load(path), portalToOpen.portal.transform.position, rot) as GameObject;
            DebugAssert.Assert((bool) portalPrefab, "we could not create the portal prefab");
            PortalDynamic portal = portalPrefab.GetComponent<PortalDynamic>();
            DebugAssert.Assert((bool) portal, "could not find the dynamicportal script on the portal object");
            // pull the table file name and the boundry volume off of the portal before setting up the dynamic portal
            portal.SetUpDynamicShortcutPortal(sim.Racer, portalShortcutScript.exitPortal,
                                                            portalToOpen.portal.collider, portalShortcutScript.transferPointTValue,
                                                            portalShortcutScript.transferSpline, portalShortcutScript.exitVelocity,
                                                            portalShortcutScript.overwritePosition, portalShortcutScript.overwriteRotation);
			
            portal.duration = -1;
            portalToOpen.portalScript = portal;
            portalToOpen.opened = true;

            //Moving out the plane of collision so we don't immediately die.
            portalPrefab.transform.position += portalToOpen.portal.transform.forward * 3.0f; //Moving the portal on the forward axis

            Vector3 newPosition = portalPrefab.transform.position;
            newPosition.y = portalToOpen.portal.collider.transform.position.y;
            portalPrefab.transform.position = newPosition;
        }
    }

    public int GetTotalAirPoints()
    {
        return (int)playerGameData.abilityPoints.trickAirPoints;
    }

    public int GetTotalTrickPoints()
    {
        return (int)playerGameData.abilityPoints.trickFlipPoints + (int)playerGameData.abilityPoints.trickSpinPoints + (int)playerGameData.abilityPoints.trickRollPoints;
    }

    public int GetTotalPointsByAction()
    {
        return GetTotalAirPoints() + GetTotalTrickPoints();
    }

    protected virtual void UpdateAirborneState()
    {

    }

    protected void NetworkDisconnected()
    {
        // Clearing the id and view ids leaves the views matching nothing until they are assigned
        // again.
        networkPlayerId = -1;
        networkConnectionValid = false;
        if (unreliableNetworkView)
        {
            unreliableNetworkView.viewID = NetworkViewID.unassigned;
        }
        if (reliableNetworkView)
        {
            reliableNetworkView.viewID = NetworkViewID.unassigned;
        }
    }

    protected void OnMigrateHostBegin()
    {
        networkConnectionValid = false;
    }

    protected void DebugWarning(object message)
    {
        Debug.LogWarning("[Racer: " + Name + "] " + message);
    }

    protected void DebugPrint(object message)
    {
        // With the default level of 0, this always prints. Levels 1 and 2 are opt-in.
        if (debugPrintLevel >= 0)
        {
            print("[Racer: " + Name + "] " + message);
        }
    }

    protected void DebugPrint1(object message)
    {
        if (debugPrintLevel >= 1)
        {
            print("[Racer: " + Name + "] " + message);
        }
    }

    protected void DebugPrint2(object message)
    {
        if (debugPrintLevel >= 2)
        {
            print("[Racer: " + Name + "] " + message);
        }
    }

	[Serializable]
	public class ReliableSyncData
	{
	    public ReliableSyncData()
	    {
		    // A fresh instance holds the same defaults as one that has been reset.
		    Reset();
	    }

		public void Reset()
	    {
			receivedData = false;

		    raceState = RACESTATE.INIT;            
		    readyToRace = false;
		    joinedLate = false;
            // -1 marks no spline, no vote or no grid slot yet. It fits the sbyte wire format used
            // for the spline index and the vote.
            raceSplineIndex = -1;
		    raceCheckpoint = 0;
		    raceLap = 0;
            raceFinished = false;
            raceFinishTime = 0.0f;
		    nextRaceVote = -1;

            raceStartBoosting = false;
		    startGridPosition = -1;
            weaponHits = 0;
            airPoints = 0;
            portalsTaken = 0;
			currentPowerup = 6;
		    raceSeed = 0;
		    ticketsNeeded = 0;
	    }

	    public bool receivedData;

	    public RACESTATE raceState;
	    public int raceSeed;
	    public bool readyToRace;
	    public bool joinedLate;
		public bool raceFinished;

		public bool raceStartBoosting;

        public float raceFinishTime;
        public int startGridPosition;
        public int weaponHits;
        public int airPoints;
        public int portalsTaken;

		public int raceSplineIndex;
        public int raceCheckpoint;
        public int raceLap;
		public int nextRaceVote;

		public int currentPowerup;

		public int powerupLevel;

	    public int ticketsNeeded;
	}

    [Serializable]
    public class UnreliableSyncData
    {
        public UnreliableSyncData()
        {
            // The averager is built before Reset because Reset clears it.
            timeSinceAverager = new ValueAverager(50);

            Reset();
        }

        public void Reset()
        {
            frameCountOfLastPacket = 0;

            packetCount = 0;
            packetsDropped = 0;
            packetsReceived = 0;

            timeSinceAverager.Reset();

            ignoreSync = false;
            hasBeenApplied = false;
            rawTimestamp = null;
            timestamp = null;
            pos = Vector3.zero;
            velocity = Vector3.zero;
            rot = Quaternion.identity;
            angularVelocity = Vector3.zero;
            consecutiveOutOfOrderCount = 0;

            sendRateAdjustFine = false;
            lastOldPacketWarning = null;
            lastSendRateDecrease = null;
            lastSendRateIncrease = null;
            sendRateThrottle = 1.0f;
            badSendRate = 15.0f;
        }

        public int frameCountOfLastPacket;

        public int packetCount;
        public int packetsDropped;
        public int packetsReceived;

        public ValueAverager timeSinceAverager;

        public bool ignoreSync;
        public bool hasBeenApplied;
        public int consecutiveOutOfOrderCount;
        public double? rawTimestamp;
        public double? timestamp;

        public Vector3 pos;
        public Vector3 velocity;
        public Quaternion rot;
        public Vector3 angularVelocity;
        public double? lastOldPacketWarning;

        // Adjust sendrate control fields
        public bool sendRateAdjustFine;
        public double? lastSendRateDecrease;
        public double? lastSendRateIncrease;
        public float sendRateThrottle;
        public float badSendRate;
    }

    /// <summary>
    /// Used both as the portal opening radius and as an argument to the spline closest-point
    /// search.
    /// </summary>
    public const float PORTAL_ROCK_OPEN_DIST = 100.0f;
    public int debugPrintLevel = 0;

    private List<DynamicPortalClass> m_dynamicPortalList;
    private GameObject shortcutPortalParent;

    // useful programming game data that contains the variables that need to be written to be tracked
    public RacerPlayerGameData playerGameData;

    public RaceObjects raceLayoutData;

    // The following variables contain public access to the state of the racer/racer vehicle
    public bool networkConnectionValid;
    public int natRank;
	public bool proxyConnection;

    public Vector3 Position;
    public Vector3 Direction;
    public Vector3 Velocity;

    public NetworkView reliableNetworkView;
    public NetworkView unreliableNetworkView;

    public ReliableSyncData reliableSyncData = new ReliableSyncData();
    public UnreliableSyncData unreliableSyncData = new UnreliableSyncData();

    // The following variables contain all the data we use to do our computations 
    protected Transform Transform;
    protected Rigidbody RigidBody;

    // when the CloseEnough dist between sim/oracle is this or less, he's close enough.
    public float CloseEnoughDist = 0.05f;
    // If the car is within this distance, don't teleport it to the correct position, just apply a differential force to it so it gets toward the right position
    public float TeleportDist = 20.0f;
    // When this car's physics speed is this speed or less, consider it sitting still and teleport it to the correct location
    public float SittingStillSpeed = 0.01f;
    // Clearly you can't do an infinite extrapolation, so we limit extrapolations to half a second.
    public float ExtrapolationTime = 0.5f;

    // this the racer's opinion on the current raceSpline he resides on.
    public Spline _raceSpline;

    // The t value is the percentage of this specific spline that the racer has traversed.
    public float raceSplineT;
    // The u value is the signed distance of the racer from the raceline,
    // it is positive if the racer is to the right of the spline, negative if the racer is to the left
    public float raceSplineU;

    private VehicleInstance _VehicleInstance;
    public VehicleInput VehicleInputs;

    public bool inputNotAllowed;

    public float DebugOutAccel;
    public float DebugOutBrake;
    public float DebugOutSteering;
    public float DebugOutSteerAngle;
	
	


	// Default Values
    public float TuneManoveringLowSpeed = 5.0f;
    public float TuneFullAccelAngle = 0.9f;
    public float TuneFullBrakeAngle = 0.5f;
    public float TuneCornerCoefFriction = 1.5f;
    public float TuneSteerAngleToInput = 60.0f;

    public List<RacerDistancePair> closestRacers;
    public int racePosition;

    // USED AS A DEBUG POINT SO THAT WE WILL HAVE DETERMINISTIC POWER UP GET!
    public bool useLoadedRollForPowerups;

    private float _distSinceLastCheckpointOnPrevSpline;
    public float tOfLastCheckpoint;
    public float distToNextCheckpoint;
    public float damage;

    public bool raceStartBoostEnabled;
    public float raceStartBoostTime;
    public bool raceStarted;

    public Vector3 posOfNextCheckpoint;
    public bool updateAfterTeleport;

    public AirCombo comboSystem;
	
	/// <summary>
	/// Whole seconds of this value are compared against the race timer to pace the recording.
	/// </summary>
	public float positionRecordLastRecordedTime;

    public RaceRecorder.RecordDataRace positionRecord  // This stores the record data.
    {
        get;
        protected set;
    }

    // we do our game logic processing in the FixedUpdate function, keeping everything synced together nicely, so we need to keep a handle to the game
    // so to not have to reference GetComponent every frame.
    protected RaceLogic raceLogic;

	/// <summary>
	/// Disable position correction forces..
	/// </summary>
	public bool disablePositionCorrection = false;
	public bool disablePositionTeleports = false;


	/// <summary>
	/// This is the airborne and landing state of the racer
	/// </summary>
	public AIRBORNE_STATE airborneState;
	public enum AIRBORNE_STATE
	{
		NONE,
		AIRBORNE,
		STARTLANDING,
		BADLANDINGKILLPOINTS,
		BADLANDINGWAITFORKILL,
		GOODLANDINGTALLYPOINTS,
		GOODLANDINGWAITFORTALLYTOBEDONE,
		TOTALPOINTS,
		FINISHLANDING,
		LANDED
	}

	/// <summary>
	/// RacerDistancePair holds information to help sort the racers by distance to other references
	/// </summary>
	public struct RacerDistancePair
    {
        public Racer racer;
        public float distance;
    }
}
