/*
 * Shows and hides flamethrower parts on three mounts, indexed 0 to 2, and attaches flame effects
 * to them. Awake looks up each mount's tank, bottle, nozzle, flame and effect-nozzle bones by
 * name. The Turn* methods only set per-mount flags, which LateUpdate applies each frame by scaling
 * each found bone to one or zero. TurnOnNozzles and SprayFire also request or release persistent
 * effects from FxManager for each mount, and SprayFire adds a coloured point light that
 * StopSprayingFire removes.
 */
using UnityEngine;

public class FlamethrowerController : MonoBehaviour
{
    
		/// <summary>
		/// Tells DestroyPointLight whether m_pointLightObj still has to be destroyed.
		/// </summary>
		private bool m_pointLightOn = false;
		private GameObject m_pointLightObj = null;
		private Vector3 m_pointLightOffset;
	    
    public Transform[] m_extraTank = new Transform[3];
    public Transform[] m_fireBottle = new Transform[3];
    public Transform[] m_nozzle = new Transform[3];

    public Transform[] m_flameBone = new Transform[3];
    public Transform[] m_fxNozzle = new Transform[3];
    
    /// <summary>
    /// Per-mount visibility flags; they take effect only in LateUpdate.
    /// </summary>
    private bool[] m_enableTank = new bool[3];
    private bool[] m_enableBottle = new bool[3];
    private bool[] m_enableNozzle = new bool[3];

    /// <summary>
    /// Effect instances per mount; a non-null entry means the effect exists and will not be
    /// requested again.
    /// </summary>
    private GameObject[] m_pilotLightFx = new GameObject[3];
    private GameObject[] m_firesprayFx1 = new GameObject[3];
    private GameObject[] m_firesprayFx2 = new GameObject[3];
        

	private void Awake()
    {
            // find the tank bones
        m_extraTank[0] = OOB.FindBone(gameObject.transform, "Extra_Tank_01");
        m_extraTank[1] = OOB.FindBone(gameObject.transform, "Extra_Tank_02");
        m_extraTank[2] = OOB.FindBone(gameObject.transform, "Extra_Tank_03");
        
        m_fireBottle[0] = OOB.FindBone(gameObject.transform, "Fire_Bottle_01");
        m_fireBottle[1] = OOB.FindBone(gameObject.transform, "Fire_Bottle_02");
        m_fireBottle[2] = OOB.FindBone(gameObject.transform, "Fire_Bottle_03");
        
        m_nozzle[0] = OOB.FindBone(gameObject.transform, "Nozzle_01");
        m_nozzle[1] = OOB.FindBone(gameObject.transform, "Nozzle_02");
        m_nozzle[2] = OOB.FindBone(gameObject.transform, "Nozzle_03");

        m_flameBone[0] = OOB.FindBone(gameObject.transform, "Flame_01");
        m_flameBone[1] = OOB.FindBone(gameObject.transform, "Flame_02");
        m_flameBone[2] = OOB.FindBone(gameObject.transform, "Flame_03");

        m_fxNozzle[0] = OOB.FindBone(gameObject.transform, "Fx_Nozzle_01");
        m_fxNozzle[1] = OOB.FindBone(gameObject.transform, "Fx_Nozzle_02");        
        m_fxNozzle[2] = OOB.FindBone(gameObject.transform, "Fx_Nozzle_03");        
        
        // Every part starts hidden until a Turn* call sets its flag.
        for(int i=0; i != 3; ++i)
        {
            m_enableTank[i]     = false;
            m_enableBottle[i]   = false;
            m_enableNozzle[i]   = false;
        }
		
		m_pointLightOn = false;
		m_pointLightObj = null;
		// The point light sits one unit along this object's local negative Z.
		m_pointLightOffset = new Vector3( 0.0f, 0.0f, -1.0f );
	}

    private void OnDestroy()
    {
        // Releases every pilot light and spray effect back to FxManager when this object is
        // destroyed.
        TurnOnNozzles(false, false, false, 0);
        SprayFire(false, false, false, 0);
    }

	public void TurnOnTanks(bool tank1, bool tank2, bool tank3)
    {
        m_enableTank[0] = tank1;
        m_enableTank[1] = tank2;
        m_enableTank[2] = tank3;        
    }
    public void TurnOnNozzles(bool nozzle1, bool nozzle2, bool nozzle3, int slowLevel=0)
    {
        m_enableNozzle[0] = nozzle1;
        m_enableNozzle[1] = nozzle2;
        m_enableNozzle[2] = nozzle3; 
        
        // slowLevel indexes FxManager's effect arrays, so it must lie within their length.
        TurnOnPilotLight(0, nozzle1, slowLevel);
        TurnOnPilotLight(1, nozzle2, slowLevel);
        TurnOnPilotLight(2, nozzle3, slowLevel);
    }
	private void CreatePointLight(int slowLevel)
	{
		PointLightManager pointLights = PointLightManager.GetInstance();
		if(pointLights == null)
			return;
		
		// Slow level 0 gives the red light type, and any other value gives the blue one.
		PointLightManager.PointLightType type = PointLightManager.PointLightType.FLAME_TRACKS_RED;
		switch(slowLevel) {
			case 0:
				type = PointLightManager.PointLightType.FLAME_TRACKS_RED;
				break;
				
			case 1:
			default:
				type = PointLightManager.PointLightType.FLAME_TRACKS_BLUE;
				break;
		}
		
		m_pointLightObj = pointLights.CreatePointLight( type, gameObject);
		m_pointLightOn = true;
		m_pointLightObj.transform.localPosition = m_pointLightOffset;
	}
	
	private void DestroyPointLight()
	{
		if(m_pointLightOn)
		{
			m_pointLightOn = false;
			Destroy(m_pointLightObj);
		}
	}

    public void SprayFire(bool flame1, bool flame2, bool flame3, int slowLevel=0)
    {
        TurnOnFireSpray(0, flame1, slowLevel);
        TurnOnFireSpray(1, flame2, slowLevel);
        TurnOnFireSpray(2, flame3, slowLevel);
		
		// A light is created on each call in which any mount sprays.
		if(flame1 || flame2 || flame3)
			CreatePointLight(slowLevel);	
    }
    public void TurnOnBottles(bool bottle1, bool bottle2, bool bottle3)
    {
        m_enableBottle[0] = bottle1;
        m_enableBottle[1] = bottle2;
        m_enableBottle[2] = bottle3;        
    }
    public void TurnOffBottle(int bottleIndex)
	{
	    // bottleIndex must be 0, 1 or 2; any other value throws IndexOutOfRangeException.
	    m_enableBottle[bottleIndex] = false;
	}
    public void StopSprayingFire()
    {
        // Only stops emission; the effect objects and their references are kept, whereas the off
        // path of TurnOnFireSpray destroys them.
        for(int i=0; i != 3; ++i)
        {
            if(m_firesprayFx1[i])
                m_firesprayFx1[i].particleEmitter.emit = false;
            if(m_firesprayFx2[i])
                m_firesprayFx2[i].particleEmitter.emit = false;
            if(m_pilotLightFx[i])
                m_pilotLightFx[i].particleEmitter.emit = false;
        }
		
		DestroyPointLight();
    }

    private void TurnOnPilotLight(int index, bool on, int slowLevel)
    {
        FxManager fxm = FxManager.GetInstance();
        if(fxm)
        {
            if(on)
            {
                if(!m_pilotLightFx[index])
                {
                    m_pilotLightFx[index] = fxm.RequestPersistentFx(fxm.m_flamegunPilotLight[slowLevel]);
                    if(m_pilotLightFx[index])
                    {
                        Transform rootBone = m_flameBone[index];                        
                        // The later local position and local Euler angles override the world
                        // position and forward set here. The final pose is therefore the flame
                        // bone's origin with a fixed -18 degree pitch.
                        m_pilotLightFx[index].transform.parent                  = rootBone;
                        m_pilotLightFx[index].transform.position                = Vector3.zero;
                            
                        m_pilotLightFx[index].transform.forward                 = rootBone.forward;
                        m_pilotLightFx[index].transform.localPosition           = Vector3.zero;
                        m_pilotLightFx[index].transform.localEulerAngles        = new Vector3(-18.0f,0.0f,0.0f);
                    }                
                }
            }
            else
            {
                if(m_pilotLightFx[index])
                {
                    fxm.DestroyPersistentFx( ref m_pilotLightFx[index] );
                    m_pilotLightFx[index] = null;
                }
            }
        }
    }
    private void TurnOnFireSpray(int index, bool on, int slowLevel)
    {
        FxManager fxm = FxManager.GetInstance();
        if(fxm)
        {
            if(on)
            {
                // Both spray layers use the same fixed offset from the effect nozzle bone.
                Vector3 offset	= new Vector3(0.0f, -0.1155475f, -0.2031574f);
                // Existing instances are kept, so repeated calls with on set do not stack effects.
                if(!m_firesprayFx1[index])
                {
                    m_firesprayFx1[index] = CreateFx(fxm.m_flamegunFireSpray1[slowLevel], m_fxNozzle[index], offset);
                }
                if(!m_firesprayFx2[index])
                {
                    m_firesprayFx2[index] = CreateFx(fxm.m_flamegunFireSpray2[slowLevel], m_fxNozzle[index], offset);
                }
            }
            else
            {
                if(m_firesprayFx1[index])
                    fxm.DestroyPersistentFx( ref m_firesprayFx1[index] );
                if(m_firesprayFx2[index])
                    fxm.DestroyPersistentFx( ref m_firesprayFx2[index] );
            }
        }  
    }
    /// <summary>
    /// Returns null when FxManager is missing or hands back no instance; otherwise it parents the
    /// instance to rootBone at the given offset with no local rotation.
    /// </summary>
    private GameObject CreateFx(GameObject asset, Transform rootBone, Vector3 offset)
    {
        GameObject fxInstance = null;
        FxManager fxm = FxManager.GetInstance();
        if(fxm)
        {
            fxInstance = fxm.RequestPersistentFx(asset);
            if(fxInstance)
            {
                fxInstance.transform.parent         = rootBone;
                // The local position on the next line overrides this world position.
                fxInstance.transform.position       = Vector3.zero;
                fxInstance.transform.localPosition  = offset;
                fxInstance.transform.localRotation  = Quaternion.identity;
            }
        }
        return fxInstance;
    }
    
    /// <summary>
    /// Runs after animation each frame, so the flag-driven scale wins over any animated scale. A
    /// scale of zero hides a part without deactivating it.
    /// </summary>
    public void LateUpdate()
    {
        for(int i = 0; i != 3; ++i)
        {
            if(m_extraTank[i] != null)
            {
                if(m_enableTank[i])
                    m_extraTank[i].localScale   = Vector3.one;
                else
                    m_extraTank[i].localScale   = Vector3.zero;
            }
            if(m_nozzle[i] != null)
            {
                if(m_enableNozzle[i])
                    m_nozzle[i].localScale   = Vector3.one;
                else
                    m_nozzle[i].localScale   = Vector3.zero;
            }
            if(m_fireBottle[i] != null)
            {
                if(m_enableBottle[i])
                    m_fireBottle[i].localScale   = Vector3.one;
                else
                    m_fireBottle[i].localScale   = Vector3.zero;
            }
        }
    }

}
