

/*
 * Builds and draws tire-track decals as one Unity mesh. Callers feed ground contact points to
 * AddTireTrack, which stores them in a 100-slot ring of TireTracksGeometry entries, and each entry
 * links back to the previous point of its strip by absolute count. StopTireTracks breaks that
 * chain, so the next point begins a new strip. UpdateTireTracks, called repeatedly, rebuilds the
 * mesh only when AddTireTrack has flagged a change, turning each linked pair into a textured quad;
 * it then expires the road-mark window opened by LeaveSkidMarks and passes the occluder set by
 * SetOccluderPosition to the material.
 */
using UnityEngine;


//-------------------------------------------------------------------------------------------
public class TireTracksGeometry
{
	/// <summary>
	/// Seconds used as the divisor in GetAge.
	/// </summary>
	public const float TIRE_TRACK_LIFE = 2.0f;

	public Vector3 pos;
	public Vector3 normal;
	public Vector4 tangent;
	public float time;
	/// <summary>
	/// Left and right edge points, half of m_tiretrackWidth to either side of pos across the step
	/// direction; a strip's first point only gets them when its second point arrives.
	/// </summary>
	public Vector3 posL;
	public Vector3 posR;
	/// <summary>
	/// Absolute count of the previous point in the strip, not its slot, or -1 when this point
	/// starts a strip and so draws no quad.
	/// </summary>
	public int lastIndex;
	/// <summary>
	/// Set by StopTireTracks on a strip's last committed point so its quad fades out; cleared
	/// whenever the slot is rewritten.
	/// </summary>
	public bool isTail;
	/// <summary>
	/// Set on the slot that will hold a strip's first quad, so that quad fades in.
	/// </summary>
	public bool isHead;
	public TIRE_TRACK_MATERIAL trackMaterial;

	/// <summary>
	/// Elapsed time since the point was written, divided by TIRE_TRACK_LIFE and passed through
	/// OOB.saturate; a point written 1 s ago gives 0.5 before that call.
	/// </summary>
	public float GetAge()
	{
		float age = OOB.saturate((Time.time - time) / TIRE_TRACK_LIFE);
		return age;
	}

}


//------------------------------------------------------------------------------------------
public class TireTracksFx
{
	/// <summary>
	/// Ring size: the point with absolute count n lives in slot n % 100, so newer points overwrite
	/// the oldest.
	/// </summary>
	const int MAX_TIRE_TRACKS = 100;
	/// <summary>
	/// Points are lifted this far along the surface normal.
	/// </summary>
	public const float TIRE_TRACK_GROUND_OFFSET = 0.06f;
	/// <summary>
	/// A new point nearer than this to the last committed one replaces the in-progress slot instead
	/// of being committed.
	/// </summary>
	public const float TIRE_TRACK_MIN_DISTANCE = 1.0f;
	public const float TIRE_TRACK_FADEIN_DISTANCE = 1.0f;

	public TireTracksGeometry[] m_tireTracksGeometry;
	/// <summary>
	/// Count of committed points ever added; it grows past MAX_TIRE_TRACKS, which lets lastIndex be
	/// compared with m_numTracks - MAX_TIRE_TRACKS to spot overwritten predecessors.
	/// </summary>
	public int m_numTracks;
	/// <summary>
	/// Set to 1 while an uncommitted point sits in slot m_numTracks before the ring wraps, so
	/// RebuildVertexBuffer scans that slot too.
	/// </summary>
	public int m_extraTireTrackDecal;
	/// <summary>
	/// Absolute count of the last committed point, or -1 between strips.
	/// </summary>
	public int m_lastIndex;

	public GameObject m_tireTracksObject;
	public MeshFilter m_tireTracksMesh;
	public MeshRenderer m_tireTracksRenderer;
	public Material m_tireTracksMaterial;
	public bool m_rebuildVertexBuffer;
	public bool m_leavingRoadMarks;
	public float m_leavingRoadMarksTime;
	public Vector3 m_occluderPos;
	public float m_occluderRadius;
	public float m_occluderFadeout;
	public float m_tiretrackWidth = 0.6f;

	/// <summary>
	/// Slot of the newest written point of the live strip and the slot before it; both are -1
	/// between strips. m_headLength is the distance from the last committed point to the newest
	/// position.
	/// </summary>
	private int m_headTrack;
	private int m_neckTrack;
	private float m_headLength;

    /// <summary>
    /// Shared parent for every instance's track object, created by the first constructor after
    /// startup or after CleanupGFX.
    /// </summary>
    static public GameObject sm_tireTracksGroup = null;

	public TireTracksFx(bool localPlayer, float tiretrackWidth)
	{
		if (TireTracksFx.sm_tireTracksGroup == null)
			TireTracksFx.sm_tireTracksGroup = new GameObject("Tire Tracks");

        m_tireTracksObject = new GameObject();
        m_tireTracksObject.name = "TireTrack";
        m_tireTracksObject.transform.parent = TireTracksFx.sm_tireTracksGroup.transform;

		// set the tiretrack object layer
		int defaultlayerMask = LayerMask.NameToLayer("OnlyCollideWithGround");
        m_tireTracksObject.layer = defaultlayerMask;

		// setup tiretrack mesh
		if (m_tireTracksObject.GetComponent(typeof(MeshFilter)) == null)
		{
			m_tireTracksMesh = m_tireTracksObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
		}

        if(m_tireTracksObject.GetComponent(typeof(MeshRenderer)) == null)
        {
        	// setup tiretrack material & mesh renderer

        	m_tireTracksMaterial = SystemAssets.Load("tireTracks/mat_tireTracks") as Material;

            m_tireTracksRenderer = m_tireTracksObject.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
            m_tireTracksRenderer.material = m_tireTracksMaterial;
			m_tireTracksRenderer.castShadows = false;
			m_tireTracksRenderer.receiveShadows = true;
        }

		// All 100 entries are allocated up front and reused, so AddTireTrack never allocates.
		m_tireTracksGeometry = new TireTracksGeometry[MAX_TIRE_TRACKS];
		for (int i=0; i<MAX_TIRE_TRACKS; ++i)
		{
			m_tireTracksGeometry[i] = new TireTracksGeometry();
		}

		m_numTracks = 0;
		// -1 means no strip is in progress, so the first AddTireTrack starts one.
		m_lastIndex = -1;
		m_rebuildVertexBuffer = false;
		m_leavingRoadMarks = false;
		m_headTrack = -1;
		m_neckTrack = -1;
		m_tiretrackWidth = tiretrackWidth;
	}

	public static void CleanupGFX()
	{
		// Only drops the static reference; the group object is not destroyed here, and the next
		// constructor creates a fresh one.
		if (sm_tireTracksGroup != null)
			sm_tireTracksGroup = null;
	}

	public void SetOccluderPosition(Vector3 position, float occluderSize)
	{
		m_occluderPos = position;
		// The stored radius is 40% of the given size, so 5 gives 2; it reaches the material in
		// UpdateTireTracks.
		m_occluderRadius = occluderSize * 0.4f;
	}

	public void AddTireTrack(Vector3 position, Vector3 normal, GROUND_MATERIAL groundMat)
	{
		bool newtrack = true;

		// determine tire track material from the ground material
		TIRE_TRACK_MATERIAL trackMaterial;
		// Road leaves marks only inside the window opened by LeaveSkidMarks; outside it, and on
		// any material other than sand or dirt, the strip is ended and nothing is added.
		if (groundMat == GROUND_MATERIAL.ROAD)
		{
			if (m_leavingRoadMarks)
			{
				trackMaterial = TIRE_TRACK_MATERIAL.ROAD;
			}
			else
			{
				StopTireTracks();
				return;
			}
		}
		else
		{
			switch (groundMat)
			{
				case GROUND_MATERIAL.SAND:		trackMaterial = TIRE_TRACK_MATERIAL.SAND;		break;
				case GROUND_MATERIAL.DIRT:		trackMaterial = TIRE_TRACK_MATERIAL.DIRT;		break;
				default:
					StopTireTracks();
					return;
			}
		}

        m_extraTireTrackDecal = 0;
        if (m_lastIndex != -1)
        {
        	TireTracksGeometry geo = m_tireTracksGeometry[m_lastIndex % MAX_TIRE_TRACKS];
        	Vector3 newpos = position + normal * TIRE_TRACK_GROUND_OFFSET;
        	Vector3 oldpos = geo.pos;
        	float dist = Vector3.Distance(newpos, oldpos);
        	// Example: if the last committed point is 0.4 away, this point overwrites the
        	// in-progress slot and m_numTracks stays put.
        	if (dist < TIRE_TRACK_MIN_DISTANCE)
        	{
        		// too close to the last track: keep updating the current one
        		newtrack = false;

        		// Before the ring wraps, RebuildVertexBuffer stops at m_numTracks, so the extra
        		// slot must be counted explicitly for the in-progress quad to show.
        		if (m_numTracks < MAX_TIRE_TRACKS)
		            m_extraTireTrackDecal = 1;
	        }

	        // Stored even at 1 or more and used raw as the head quad's alpha, so the newest quad
	        // fades in as the tire moves away from the last committed point.
	        m_headLength = dist;
        }

		// Always the slot just past the last committed point: a fresh one on first use, and the
		// same slot again while newtrack stays false.
		int index = m_numTracks % MAX_TIRE_TRACKS;
		TireTracksGeometry g = m_tireTracksGeometry[index];

	    // add tire track
	    g.pos = position + normal * TIRE_TRACK_GROUND_OFFSET;
	    g.normal = normal;
	    // Stores the absolute count, not the slot, so RebuildVertexBuffer can tell whether the
	    // predecessor has since been overwritten.
	    g.lastIndex = m_lastIndex;
	    g.time = Time.time;
	    g.trackMaterial = trackMaterial;
	    g.isTail = false;

		// compute the track edges perpendicular to the step
		if (m_lastIndex != -1)
		{
			TireTracksGeometry prev = m_tireTracksGeometry[m_lastIndex % MAX_TIRE_TRACKS];

		    Vector3 deltadir = g.pos - prev.pos;
			// Crossing the step with the normal gives a sideways unit vector; a zero-length step
			// yields a zero vector, which collapses both edges onto pos.
			Vector3 orthodir = Vector3.Cross(deltadir, normal).normalized;

		    g.posL = g.pos + orthodir * m_tiretrackWidth * 0.50f;
		    g.posR = g.pos - orthodir * m_tiretrackWidth * 0.50f;
		    g.tangent = new Vector4(orthodir.x, orthodir.y, orthodir.z, 1.0f);

		    // The strip's first point had no direction when it was written, so it borrows this
		    // step's edges and tangent.
		    if (prev.lastIndex == -1)
		    {
		    	prev.tangent = g.tangent;
		    	prev.posL = prev.pos + orthodir * m_tiretrackWidth * 0.50f;
		        prev.posR = prev.pos - orthodir * m_tiretrackWidth * 0.50f;
		    }
		}

		m_rebuildVertexBuffer = true;

        // Increment the number of tracks and set the last index
        if (newtrack)
        {
	        m_numTracks++;

			int newindex = m_numTracks % MAX_TIRE_TRACKS;
			TireTracksGeometry n = m_tireTracksGeometry[newindex];
			// When the point just committed started the strip, the next slot, which will hold the
			// strip's first quad, is marked as its head.
			if (m_lastIndex == -1)
			{
				n.isHead = true;
			}else
			{
				n.isHead = false;
			}
	        m_lastIndex = m_numTracks - 1;
	    }

		// keep track of the head and neck entries of the current strip
		if (index != m_headTrack) 
		{
			m_neckTrack = m_headTrack;
			m_headTrack = index;
		}
	}
	
	// clear the last index to break dependency, and also mark the neck as a tail
	public void StopTireTracks()
	{
		// With no predecessor, the next AddTireTrack starts a fresh strip whose first point draws
		// no quad.
		m_lastIndex = -1;
		if ((m_neckTrack != -1) && (m_tireTracksGeometry != null))  //failsafe for resetting the game world early
		{
			TireTracksGeometry neckTrackGeo = m_tireTracksGeometry[m_neckTrack];
			neckTrackGeo.isTail = true;
		}

		m_neckTrack = -1;
		m_headTrack = -1;
	}

	public void DestroyTireTracks()
	{
		if(m_tireTracksMesh != null && m_tireTracksMesh.mesh != null)
		{
	        m_tireTracksMesh.mesh.Clear();
    	}

		if(m_tireTracksRenderer != null)
		{
        	m_tireTracksRenderer.enabled = false;
        }

	    if(m_tireTracksObject)
	    	MonoBehaviour.Destroy(m_tireTracksObject);
	}

	void RebuildVertexBuffer()
	{
		// Rebuild the whole mesh only when tracks have changed
		if (m_rebuildVertexBuffer)
		{
			if (m_tireTracksMesh != null)
			{
				// Determine amount of actual visible tracks
				int numVisibleTracks = 0;
				// Before the ring wraps, only slots below m_numTracks, plus the in-progress one,
				// hold data; after it wraps, all 100 are scanned.
				int track_terminus = Mathf.Min(m_numTracks + m_extraTireTrackDecal, MAX_TIRE_TRACKS);
				for (int i=0; i<track_terminus; ++i)
				{
					// A quad is drawn only if the point has a predecessor still in the ring.
					// Example: m_numTracks 250 gives a threshold of 150, so a point whose
					// predecessor is absolute 149 is skipped, because slot 49 now holds absolute
					// 249.
					if (m_tireTracksGeometry[i].lastIndex != -1 && m_tireTracksGeometry[i].lastIndex > (m_numTracks - MAX_TIRE_TRACKS))
						numVisibleTracks++;
				}

				// Create geometry
				Vector3[] newVertices = new Vector3[(numVisibleTracks * 4)];
		        Vector2[] newUVs = new Vector2[(numVisibleTracks * 4)];
				Vector3[] newNormals = new Vector3[(numVisibleTracks * 4)];
				Vector4[] newTangents = new Vector4[(numVisibleTracks * 4)];
				Color[] newColors = new Color[(numVisibleTracks * 4)];
				int[] newTriangles = new int[(numVisibleTracks * 6)];

				// Reset so the second pass can reuse it as the write cursor; both passes apply the
				// same test, so the arrays fill exactly.
				numVisibleTracks = 0;
				for (int i=0; i<track_terminus; ++i)
				{
					if (m_tireTracksGeometry[i].lastIndex != -1 && m_tireTracksGeometry[i].lastIndex > (m_numTracks - MAX_TIRE_TRACKS))
					{
		        		TireTracksGeometry track = m_tireTracksGeometry[i];
		        		TireTracksGeometry last = m_tireTracksGeometry[track.lastIndex % MAX_TIRE_TRACKS];

		        		// position vertices
				        newVertices[numVisibleTracks*4+0] = last.posL;
				        newVertices[numVisibleTracks*4+1] = last.posR;
				        newVertices[numVisibleTracks*4+2] = track.posL;
				        newVertices[numVisibleTracks*4+3] = track.posR;

						// normal and tangent copied from quad vertex
				        newNormals[numVisibleTracks*4+0] = last.normal;
				        newNormals[numVisibleTracks*4+1] = last.normal;
				        newNormals[numVisibleTracks*4+2] = track.normal;
				        newNormals[numVisibleTracks*4+3] = track.normal;

					    newTangents[numVisibleTracks*4+0] = last.tangent;
					    newTangents[numVisibleTracks*4+1] = last.tangent;
					    newTangents[numVisibleTracks*4+2] = track.tangent;
					    newTangents[numVisibleTracks*4+3] = track.tangent;

			            // define uv color for alpha gradient
			            float alphaL = 1.0f;
			            float alphaR = 1.0f;
			            float length = 1.0f;
			            float oldness = m_headLength * length;
				        // Vertices 0 and 1 take alphaR, and 2 and 3 take alphaL. The live head
				        // fades from m_headLength at the neck point to 0 at the newest point, and
				        // the neck quad ends on the same m_headLength, so the seam matches. The
				        // checks run in this order, so the live strip's head and neck override
				        // isTail and isHead.
				        if (i == m_headTrack)
				        {
						    alphaL = 0.0f;
						    alphaR = oldness;
				        }else if (i == m_neckTrack)
				        {
						    alphaL = oldness;
						    alphaR = 1.0f;
				        }else if (track.isTail)
				        {
						    alphaL = 0.0f;
						    alphaR = 1.0f;
				        }else if (track.isHead)
				        {
						    alphaL = 1.0f;
						    alphaR = 0.0f;
				        }else
				        {
						    alphaL = 1.0f;
						    alphaR = 1.0f;
				        }
				        
				        newColors[numVisibleTracks*4+0] = new Color(1.0f, 1.0f, 1.0f, alphaR);
				        newColors[numVisibleTracks*4+1] = new Color(1.0f, 1.0f, 1.0f, alphaR);
				        newColors[numVisibleTracks*4+2] = new Color(1.0f, 1.0f, 1.0f, alphaL);
				        newColors[numVisibleTracks*4+3] = new Color(1.0f, 1.0f, 1.0f, alphaL);

				        // define decal texture atlas
				        float u0 = 0.0f;
				        float u1 = 0.50f;
				        float v0 = 0.50f;
				        float v1 = 1.0f;

				        // Atlas quadrants: road and unknown use u 0-0.5, v 0.5-1; sand uses u
				        // 0.5-1, v 0.5-1; dirt uses u 0-0.5, v 0-0.5.
				        switch (track.trackMaterial)
				        {
				            case TIRE_TRACK_MATERIAL.SAND:	u0 = 0.50f;		u1 = 1.0f;		break;
				            case TIRE_TRACK_MATERIAL.DIRT:	v0 = 0.0f;		v1 = 0.50f;		u0 = 0.0f;		u1 = 0.50f;		break;
				            case TIRE_TRACK_MATERIAL.ROAD:
				            default:
								u0 = 0.0f;	u1 = 0.50f;	v0 = 0.50f;	v1 = 1.0f;
				            	break;
				        }

						// scoot the edges in so that we can get some ground coverage
				        u0 = u0 + 0.01f;
				        u1 = u1 - 0.01f;
				        v0 = v0 + 0.01f;
				        v1 = v1 - 0.01f;

						// Setup mesh UVs
					    newUVs[numVisibleTracks*4+0] = new Vector2(u0, v0);
					    newUVs[numVisibleTracks*4+1] = new Vector2(u1, v0);
					    newUVs[numVisibleTracks*4+2] = new Vector2(u0, v1);
					    newUVs[numVisibleTracks*4+3] = new Vector2(u1, v1);

					    // Add triangles after setting up UVs
					    newTriangles[numVisibleTracks*6 + 0] = numVisibleTracks*4 + 0;
					    newTriangles[numVisibleTracks*6 + 2] = numVisibleTracks*4 + 1;
					    newTriangles[numVisibleTracks*6 + 1] = numVisibleTracks*4 + 2;

					    newTriangles[numVisibleTracks*6 + 3] = numVisibleTracks*4 + 2;
					    newTriangles[numVisibleTracks*6 + 5] = numVisibleTracks*4 + 1;
					    newTriangles[numVisibleTracks*6 + 4] = numVisibleTracks*4 + 3;

					    numVisibleTracks++;
					}
				}

        		// Assign vertex data
		        m_tireTracksMesh.mesh.Clear();
		        m_tireTracksMesh.mesh.vertices = newVertices;
		        m_tireTracksMesh.mesh.uv = newUVs;
		        m_tireTracksMesh.mesh.normals = newNormals;
		        m_tireTracksMesh.mesh.tangents = newTangents;
		        m_tireTracksMesh.mesh.colors = newColors;
		        m_tireTracksMesh.mesh.triangles = newTriangles;
			}
			// Cleared even without a mesh filter, so the rebuild is not retried until the next
			// AddTireTrack.
			m_rebuildVertexBuffer = false;
		}
	}

    public void AllowRendering(bool enabled)
    {
        // Writes to the renderer only when the state actually changes.
        if(m_tireTracksRenderer != null && m_tireTracksRenderer.enabled != enabled)
        {
        	m_tireTracksRenderer.enabled = enabled;
        }
    }

	public void LeaveSkidMarks(float duration = 0.04f)
	{
		m_leavingRoadMarks = true;
		// Road marks stay allowed until this time, so callers must keep calling to extend it; the
		// 0.04 s default lapses after about two frames at 60 fps.
		m_leavingRoadMarksTime = Time.time + duration;
	}

	public void UpdateTireTracks()
	{
		// The rebuild runs before the road-mark window is checked, and only if AddTireTrack
		// flagged a change.
		RebuildVertexBuffer();

		// handle leaving road marks
		if (m_leavingRoadMarks)
		{
			if (Time.time > m_leavingRoadMarksTime)
			{
				m_leavingRoadMarks = false;
			}
		}

		// The occluder position is packed with w set to 0 and sent, along with its radius, on
		// every call.
		Vector4 occluderPos = new Vector4(m_occluderPos.x, m_occluderPos.y, m_occluderPos.z, 0.0f);

		m_tireTracksMaterial.SetVector("_OccluderPos", occluderPos);
		m_tireTracksMaterial.SetFloat("_OccluderRadius", m_occluderRadius);
	}
}
