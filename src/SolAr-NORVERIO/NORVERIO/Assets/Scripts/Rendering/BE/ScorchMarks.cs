/*
 * Turns its GameObject into a ground decal that can also burn. GenerateDecal picks a random
 * texture for the ground type and sets up the CarnageDecal on the same GameObject with its own
 * copy of the decal material. It then builds the decal and registers the object with
 * ScorchMarkManager. SetOnFire attaches a flame effect and sets the burn duration. Update then
 * drives the material's _FireLife and blends the flames away as time passes after GenerateDecal.
 */
using UnityEngine;

public class ScorchMarks : MonoBehaviour
{
    public Texture2D[] DirtTextures;
    public Texture2D[] SandTextures;
    public Texture2D[] GrassTextures;
    public Texture2D[] WaterTextures;
    public Texture2D[] WallTextures;
    public Texture2D[] RoadTextures;

    private Material m_decalMaterial;


    private float m_fireLife;
    /// <summary>
    /// Reciprocal of the burn duration, so Update can scale elapsed seconds into a fire life where
    /// 1 means the fire has ended; it is set to 1 when the duration is zero or negative.
    /// </summary>
    private float m_invFireLife;
    /// <summary>
    /// Time.time recorded by GenerateDecal; Update measures burn progress from it.
    /// </summary>
    private float m_bornOnDate;

    private BlendableParticle m_flames;

    public GameObject otherGuy;

    public bool GenerateDecal(GROUND_MATERIAL type, GameObject go, float decalSize, OOB.DeviceGfxPerformance deviceGfxPerformance, Vector3 surfaceNormal)
    {
        Texture2D texture = null;


        Texture2D[] texturesGroup = null;
        switch( type )
        {
            case GROUND_MATERIAL.DIRT:
                texturesGroup = DirtTextures;
            break;
            case GROUND_MATERIAL.SAND:
                texturesGroup = SandTextures;
            break;
            case GROUND_MATERIAL.GRASS:
                texturesGroup = GrassTextures;
            break;
            case GROUND_MATERIAL.WATER:
                texturesGroup = WaterTextures;
            break;
            case GROUND_MATERIAL.WALL:
                texturesGroup = WallTextures;
            break;
            case GROUND_MATERIAL.ROAD:
                texturesGroup = RoadTextures;
            break;
            default:
                texturesGroup = null;
            break;
        }

        // A type with no group, or with an empty group, returns false before any decal state is
        // touched.
        if( texturesGroup == null )
        {
            return false;
        }

        if( texturesGroup.Length == 0 )
        {
            return false;
        }

        // The int overload of Random.Range excludes its upper bound, so the index is always within
        // the array.
        int rnd = Random.Range( 0, texturesGroup.Length );
        texture = texturesGroup[rnd];

	     CarnageDecal.dCount++;

		    // Material
      	CarnageDecal dec = gameObject.GetComponent<CarnageDecal>();

        if (dec.decalMaterial == null)
        {
            Debug.Log("Scorch mark failed!  d.decalMaterial is null!");
            return false;
        }
        
        dec.affectedObjects = new GameObject[1];
        dec.affectedObjects[0] = go;
      	dec.decalMode = DecalMode.ImperfectView;
      	dec.pushDistance = 0.5f;
	
        // Copying the shared material lets each mark carry its own texture and _FireLife without
        // changing other marks.
        m_decalMaterial = new Material(dec.decalMaterial);
      	m_decalMaterial.mainTexture = texture;
      	dec.decalMaterial = m_decalMaterial;
        dec.decalSize = new Vector3(decalSize, decalSize, decalSize);
      
        // Medium-quality devices get the cheaper decal built from the given surface normal; every
        // other level uses the full CalculateDecal.
        switch( deviceGfxPerformance )
        {
            case OOB.DeviceGfxPerformance.Q1_Medium_NonRetina:
            case OOB.DeviceGfxPerformance.Q2_Medium_Retina:
                dec.CalculateCheapDecal(surfaceNormal);
            break;
            default:
                dec.CalculateDecal();
            break;
        }
        
        ScorchMarkManager instance = ScorchMarkManager.GetInstance();
        if (instance != null)
        {
            instance.AddMark(gameObject);
        }

        m_bornOnDate = Time.time;

        return true;
    }
    
    
    public void SetOnFire( float fireDuration, Quaternion orientation)
    {
      m_fireLife = fireDuration;
      // A zero or negative duration creates no flames.
      if(fireDuration > 0.0f)
      {
        m_invFireLife = 1.0f / fireDuration;

        FxManager fxManager = FxManager.GetInstance();
        if( fxManager != null )
        {
          // Any earlier flame effect is destroyed first, so only one stays attached to this mark.
          if( m_flames != null )
          {
            m_flames.Destroy();
          }
        
          m_flames = fxManager.m_scorchMarkFire.CreateBlendableParticle();

          if( m_flames != null && m_flames.fx != null )
          {
              m_flames.fx.transform.position = Vector3.zero;
              m_flames.fx.transform.localPosition = gameObject.transform.position;
              m_flames.fx.transform.parent = gameObject.transform;
    
              m_flames.fx.transform.transform.localRotation = orientation;
          }
        }
      }
      else
      {
        m_invFireLife = 1.0f;
      }
    }

    public void OnDestroy()
    {
        if( m_flames != null && m_flames.fx != null )
        {
          m_flames.Destroy();
        }
    }

	void Update()
	{
      // Seconds since GenerateDecal times the inverse duration: with a 4-second fire, 2 seconds in
      // gives 0.5.
      float fireLife = (Time.time - m_bornOnDate) * m_invFireLife;
      if(m_decalMaterial != null)
      {
        if(m_fireLife > 0.0f)
        {
          m_decalMaterial.SetFloat("_FireLife", fireLife);
        }
        else
        {
          // Without a fire the shader gets a fixed 1.0, the same value a fire reaches at its end.
          m_decalMaterial.SetFloat("_FireLife", 1.0f);
        }
      }
      
      if( m_flames != null )
      {
        if( m_flames.fx != null )
        {
          FxManager fxManager = FxManager.GetInstance();
          if( fxManager != null && fxManager.m_scorchMarkFire != null )
          {
            if( fireLife < 1.0f )
            {
              // The blend stays 0 until a quarter of the fire life, then rises to 1 by the half:
              // fireLife 0.3 gives 0.2, and 0.5 or more gives 1. _ColorBoost falls as the blend
              // rises.
              float blendValue = OOB.saturate((fireLife-0.25f)*4.0f);
        
              fxManager.m_scorchMarkFire.Blend( ref m_flames, blendValue );
        
              if( m_flames.particleRenderer != null )
              {
                 m_flames.particleRenderer.material.SetFloat("_ColorBoost", 1.0f - blendValue);
              }
            }
            else
            {
              // Once the full duration has passed, the flames are destroyed.
              m_flames.Destroy();
            }
          }
        }
      }
	}
};
