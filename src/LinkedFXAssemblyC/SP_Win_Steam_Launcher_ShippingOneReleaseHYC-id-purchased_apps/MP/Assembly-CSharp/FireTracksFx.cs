/*
 * Builds and draws a strip of flame decals on the ground behind a moving object, kept in a ring of
 * 60 point slots. AddFireTrack stores a point with left and right edges and links it to the
 * previous point by its absolute index. RebuildVertexBuffer turns each linked pair whose
 * predecessor is still in the ring into one quad of a single mesh. UpdateFireTracks is meant to
 * run each frame: it rebuilds that mesh when flagged and passes the current time and inverse
 * lifetime to the material, or hides the object once no tracks are being laid and the disable time
 * has passed. StopFireTracks breaks the strip so the next point starts a new one.
 */
using UnityEngine;

public class FireTracksFx
{
    public Transform			m_fireNozzle;
    public Vector3				m_fireNozzleForward;
    public bool					m_wheelGrounded	= false;
    public BlendableParticle	m_fireFx			= null;
	public bool					m_leavingFiretracks = false;
    public Material[]			m_fireTracksMaterial	= new Material[2];
    public FireTracksGeometry[]	m_fireTracksGeometry= null;
    public WeaponUpgradeFlags	m_weaponUpgrades;
    public float				m_tiretrackWidth		= 0.6f;
    /// <summary>
    /// Total points committed so far, never capped; a point's slot is this value modulo
    /// MAX_FIRE_TRACKS, so point 61 reuses slot 1.
    /// </summary>
    public int					m_numTracks				= 0;
	/// <summary>
	/// Set to 1 while the newest point sits uncommitted in the next free slot and the ring has not
	/// filled yet, so the rebuild loop still reaches that slot.
	/// </summary>
	public int					m_extraFireTrackDecal	= 0;
    /// <summary>
    /// Absolute index of the previous committed point, or -1 when no strip is in progress and the
    /// next point gets no quad leading into it.
    /// </summary>
    public int					m_lastIndex				= -1;

    public GameObject			m_fireTracksObject	= null;
	public MeshFilter			m_fireTracksMesh	= null;
    public MeshRenderer         m_fireTracksRenderer	= null;
	public bool					m_rebuildVertexBuffer	= false;
	/// <summary>
	/// Time.time after which UpdateFireTracks hides the object, unless tracks are still being laid.
	/// </summary>
	protected float				m_disableFireTracksTimer;
    
    /// <summary>
    /// Sized for four corners per slot; the triangles built in RebuildVertexBuffer reference only
    /// the first count*4 entries.
    /// </summary>
    private Vector3[]			m_vertices	= new Vector3[MAX_FIRE_TRACKS*4];
    private Vector2[]			m_uvs		= new Vector2[MAX_FIRE_TRACKS*4];
    private Vector2[]			m_ages		= new Vector2[MAX_FIRE_TRACKS*4];
    
    private const int   MAX_FIRE_TRACKS			    = 60;
    public const float FIRE_TRACK_GROUND_OFFSET		= 0.06f;
    public const float FIRE_TRACK_MIN_DISTANCE		= 1.0f;
    public const float FIRE_TRACK_MARK_WIDTH_LVL1   = 0.8f;
    public const float FIRE_TRACK_MARK_WIDTH_LVL2   = 2.0f;
    public const float FIRE_TRACK_MARK_WIDTH_LVL3   = 1.0f;
    
    public const float FIRE_TRACK_LIFE_LVL1         = 1.5f;
    public const float FIRE_TRACK_LIFE_LVL2         = 2.0f;
    public const float FIRE_TRACK_LIFE_LVL3         = 2.5f;
    
    
    public FireTracksFx(WeaponUpgradeFlags weaponUpgrades, float tiretrackWidth)
	{
		// The group is static, so every instance parents its object under one shared root made by
		// whichever constructor runs first.
		if(m_fireTracksGroup==null) {
			m_fireTracksGroup = new GameObject("Fire Tracks");
		}
        m_fireTracksObject = new GameObject();
        m_fireTracksObject.name = "FireTrack";
        m_fireTracksObject.transform.parent = m_fireTracksGroup.transform;
        // Stays inactive until AddFireTrack has a point to draw.
        m_fireTracksObject.active = false;
            
        const string LAYER_NAME = "OnlyCollideWithGround";
        int mask = LayerMask.NameToLayer(LAYER_NAME);
        m_fireTracksObject.layer = mask;

        if(m_fireTracksObject.GetComponent(typeof(MeshFilter))==null) {
            m_fireTracksMesh = m_fireTracksObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
        }
        if(m_fireTracksObject.GetComponent(typeof(MeshRenderer))==null) {
            m_fireTracksRenderer = m_fireTracksObject.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
            m_fireTracksRenderer.castShadows = false;
            m_fireTracksRenderer.receiveShadows = false;
        }      
    
        // Slots are allocated once here, and AddFireTrack reuses them in place.
        m_fireTracksGeometry = new FireTracksGeometry[MAX_FIRE_TRACKS];
        for(int i = 0; i != MAX_FIRE_TRACKS; ++i)
            m_fireTracksGeometry[i]	= new FireTracksGeometry();
        m_numTracks = 0;
        m_lastIndex = -1;
        m_rebuildVertexBuffer = false;
        m_tiretrackWidth	  = tiretrackWidth;
        m_weaponUpgrades	  = weaponUpgrades;        
    }

	/// <summary>
	/// CleanupGFX only drops this reference; the next constructor then creates a new group.
	/// </summary>
	public static GameObject m_fireTracksGroup = null;
	public static void CleanupGFX()
	{
		if(m_fireTracksGroup!=null) {
			m_fireTracksGroup = null;
		}
	}

    public void AddFireTrack(Vector3 position, Vector3 normal, int widthLevel)
    {
		bool bIncrementIndex = true;
		
		// The slowdown level selects the FxManager material on every call, so it must be a valid
		// index into that array.
		int slowdownLevel				= m_weaponUpgrades.GetFlameSlowdown();
		
		FxManager	fxManager	= FxManager.GetInstance();
        m_fireTracksRenderer.material = fxManager.m_fireTracksMaterial[slowdownLevel];
		
		m_extraFireTrackDecal	= 0;
        // A point closer than FIRE_TRACK_MIN_DISTANCE to the previous one is written but not
        // committed, so the next call overwrites the same slot. Example: m_numTracks is 5,
        // m_lastIndex is 4, and the new point is 0.5 away. It goes to slot 5 linked to point 4,
        // and m_extraFireTrackDecal of 1 makes the rebuild length 6, so slot 5 is still drawn.
        if(m_lastIndex != -1)
        {
            FireTracksGeometry geom					= m_fireTracksGeometry[m_lastIndex % MAX_FIRE_TRACKS];
            Vector3            positionWithOffset	= position+normal*FIRE_TRACK_GROUND_OFFSET;
            Vector3            lastWithOffset		= geom.pos;
			
            float			   distanceFromLast		= Vector3.Distance(positionWithOffset, lastWithOffset);
            if(distanceFromLast < FIRE_TRACK_MIN_DISTANCE)
            {
				bIncrementIndex		= false;
				if(m_numTracks<MAX_FIRE_TRACKS) {
					m_extraFireTrackDecal	= 1;
				}
            }            
        }                

        // Always writes the next free slot, whether or not this point gets committed.
        int i = m_numTracks % MAX_FIRE_TRACKS;	
    
        FireTracksGeometry geom2 = m_fireTracksGeometry[i];
        geom2.pos        = position+normal*FIRE_TRACK_GROUND_OFFSET;
        geom2.normal     = normal;
        geom2.lastIndex  = m_lastIndex;
        geom2.time       = Time.time;

        // Width level 0 gives 0.8, level 1 gives 2.0, and any other value gives 1.0.
        float width		 = FIRE_TRACK_MARK_WIDTH_LVL1;
        switch(widthLevel) {
	        case 0:
				width = FIRE_TRACK_MARK_WIDTH_LVL1;
				break;
	        case 1:
				width = FIRE_TRACK_MARK_WIDTH_LVL2;
				break;
	        case 2:
	        default:
				width = FIRE_TRACK_MARK_WIDTH_LVL3;
				break;
	    }
        	
        if(m_lastIndex != -1)
        {
            FireTracksGeometry geom	 = m_fireTracksGeometry[m_lastIndex % MAX_FIRE_TRACKS];
            Vector3 v				 = geom2.pos - geom.pos;
            // The tangent is perpendicular to both the travel direction and the surface normal.
            // The edges lie half the width to either side, so a width of 2.0 puts each edge 1.0
            // from the centre.
            Vector3 tangent			 = Vector3.Cross(v, normal).normalized;
            geom2.posL				 = geom2.pos + tangent*width*0.5f;
            geom2.posR				 = geom2.pos - tangent*width*0.5f;
            geom2.tangent			 = new Vector4(tangent.x, tangent.y, tangent.z, 1.0f);
            // The first point of a strip has no tangent of its own, so it borrows this segment's
            // tangent and edge positions, which gives the first quad a width.
            if(geom.lastIndex == -1)
            {
                geom.tangent		 = geom2.tangent;
                geom.posL			 = geom2.pos + tangent*width*0.5f;
                geom.posR			 = geom2.pos - tangent*width*0.5f;                
            }
        }
        
        m_fireTracksObject.active	 = true;
        m_rebuildVertexBuffer		 = true;
        
		// Commits the point: the count advances and this point becomes the predecessor of the next
		// one.
		if(bIncrementIndex) {
	        m_numTracks++;
			m_lastIndex = m_numTracks - 1;
		}
    }
    public void StopFireTracks()
    {
        // Only breaks the link; the stored points stay in the ring and keep being drawn.
        m_lastIndex = -1;
    }
    public void DestroyFireTracks()
    {
		m_leavingFiretracks = false;
	    if(m_fireTracksMesh!=null && m_fireTracksMesh.mesh!=null)
	        m_fireTracksMesh.mesh.Clear();
	    if (m_fireTracksRenderer!=null)
					m_fireTracksRenderer.enabled = false;
	    if (m_fireFx!=null)
	        m_fireFx.Destroy();
        if(m_fireTracksObject)
            UnityEngine.Object.Destroy( m_fireTracksObject );
    }
    public void StopLeavingFireTracks()
    {
        m_leavingFiretracks = false;
        // Keeps the tracks shown for the longest lifetime, 2.5 seconds, after laying stops.
        m_disableFireTracksTimer = Time.time + FIRE_TRACK_LIFE_LVL3;
    }
    private void RebuildVertexBuffer()
    {
        if(m_rebuildVertexBuffer)
        {
            if(m_fireTracksMesh != null)
            {
                int count = 0;
                // Before the ring wraps, only the first m_numTracks slots hold data, plus the
                // uncommitted slot when flagged; after it wraps, all 60 slots are scanned.
                int len = Mathf.Min(m_numTracks+m_extraFireTrackDecal, MAX_FIRE_TRACKS);
                for(int i=0; i != len; ++i)
                {
                    // A slot makes a quad only if its predecessor is still in the ring. With
                    // m_numTracks at 70 the bound is 10, so a point linked to point 5, whose slot
                    // has since been overwritten, is skipped. This first pass only counts, so the
                    // index array can be sized exactly.
                    if(m_fireTracksGeometry[i].lastIndex != -1 && m_fireTracksGeometry[i].lastIndex > m_numTracks - MAX_FIRE_TRACKS)
                        ++count;
                }
                
                int [] indices = new int [count*6];
                count = 0;
                for(int i = 0; i != len; ++i)
                {
                    if(m_fireTracksGeometry[i].lastIndex != -1 && m_fireTracksGeometry[i].lastIndex > m_numTracks - MAX_FIRE_TRACKS )
                    {
                        FireTracksGeometry geom      = m_fireTracksGeometry[i];
                        FireTracksGeometry genomPrev = m_fireTracksGeometry[geom.lastIndex % MAX_FIRE_TRACKS];
                        
                        // The previous point's edges form one end of the quad and this point's
                        // edges form the other.
                        m_vertices[count*4+0] = genomPrev.posL;
                        m_vertices[count*4+1] = genomPrev.posR;
                        m_vertices[count*4+2] = geom.posL;
                        m_vertices[count*4+3] = geom.posR;
                        
                        m_uvs[count*4+0] = new Vector2(0,0);
                        m_uvs[count*4+1] = new Vector2(1,0);
                        m_uvs[count*4+2] = new Vector2(0,1);
                        m_uvs[count*4+3] = new Vector2(1,1);
            
                        // uv2.x carries each end's creation time, which the material can compare
                        // with the _GameTime value set in UpdateFireTracks.
                        float startTime  = geom.time;
                        float endTime    = genomPrev.time;
                        m_ages[count*4+0] = new Vector2(endTime, 0);
                        m_ages[count*4+1] = new Vector2(endTime, 0);
                        m_ages[count*4+2] = new Vector2(startTime, 0);
                        m_ages[count*4+3] = new Vector2(startTime, 0);

                        // Two triangles per quad, (0,2,1) and (2,3,1), share the diagonal between
                        // corners 1 and 2.
                        indices[count*6+0] = count*4;
                        indices[count*6+2] = count*4+1;
                        indices[count*6+1] = count*4+2;
                        indices[count*6+3] = count*4+2;
                        indices[count*6+5] = count*4+1;
                        indices[count*6+4] = count*4+3;
                        
                        ++count;
                    }
                }
                m_fireTracksMesh.mesh.Clear();
                m_fireTracksMesh.mesh.vertices	= m_vertices;
                m_fireTracksMesh.mesh.uv		= m_uvs;
                m_fireTracksMesh.mesh.uv2		= m_ages;
                m_fireTracksMesh.mesh.triangles = indices;
            }
            m_rebuildVertexBuffer		= false;             
        }
    }
    public void UpdateFireTracks(int fireTrackDistanceLevel)
    {
        // Hides the object only when no tracks are being laid and the time set by
        // StopLeavingFireTracks has passed; otherwise the mesh is rebuilt if flagged and the
        // material values are refreshed.
        if(!m_leavingFiretracks && Time.time > m_disableFireTracksTimer) {
			if(m_fireTracksObject) {
	            m_fireTracksObject.active = false;
			}
        }
        else
        {
            RebuildVertexBuffer();
    
		    // Distance level 0 gives a lifetime of 1.5 seconds, level 1 gives 2.0, and any other
		    // value gives 2.5. The material receives the inverse, for example 0.5 at level 1.
		    float life				= FIRE_TRACK_LIFE_LVL1;
		    switch(fireTrackDistanceLevel) {
			    case 0:
					life = FIRE_TRACK_LIFE_LVL1;
					break;
			    case 1:
					life = FIRE_TRACK_LIFE_LVL2;
					break;
			    case 2:
			    default:
					life = FIRE_TRACK_LIFE_LVL3;
					break;
		    }
		    
            if(m_fireTracksRenderer != null && m_fireTracksRenderer.material != null) {
                m_fireTracksRenderer.material.SetFloat("_GameTime"     ,  Time.time);
                m_fireTracksRenderer.material.SetFloat("_InvLifeSpan"  ,  1.0f/life );    
            }
        }
    }
}
