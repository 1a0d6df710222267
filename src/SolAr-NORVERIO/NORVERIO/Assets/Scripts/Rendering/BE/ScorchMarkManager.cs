using UnityEngine;

//------------------------------------------------------
//   Simple class to remove old scorch marks from the
//   game once we exceed a pre-determined threshold.
//------------------------------------------------------
public class ScorchMarkManager : MonoBehaviour
{
	private const int MAX_SCORCH_MARKS = 20;
	private const float MAX_SPAWN_DISTANCE = 300f;
	
	private GameObject m_mainCamera;
	
	private static ScorchMarkManager sm_Instance = null;
	
	private int m_numScorchMarks;
	private ScorchMarkNode[] m_scorchMarks = new ScorchMarkNode[ MAX_SCORCH_MARKS ];
	
	public static GameObject sm_scorchMarkGroup;
	
	//------------------------------------------------------
	public static ScorchMarkManager GetInstance()
	{
		return sm_Instance;
	}

	//------------------------------------------------------
	protected void Awake()
	{
		sm_Instance = this;

        m_mainCamera = GameObject.Find("Main Camera");

        if (sm_scorchMarkGroup == null)
        {
            sm_scorchMarkGroup = new GameObject("Scorch Marks");
        }
    }

    //------------------------------------------------------
    void OnDestroy()
    {
        // get rid of all the scorch marks
        if (sm_scorchMarkGroup != null)
        {
            GameObject.Destroy(sm_scorchMarkGroup);
            sm_scorchMarkGroup = null;
        }
    }


    public void ClearScorchMarks()
    {
        int numScorchMarksToClear = m_numScorchMarks;
        for (int i = 0; i < numScorchMarksToClear; i++)
        {
            RemoveScorchMark( 0 );
        }
    }

	private void RemoveScorchMark( int idx )
	{
		if( m_numScorchMarks > 0  && idx < m_numScorchMarks )
		{
            if (m_scorchMarks[idx].gameObject)
            {
                m_scorchMarks[idx].gameObject.SetActive(false);
                GameObject.Destroy(m_scorchMarks[idx].gameObject);
                m_scorchMarks[idx].gameObject = null;
            }
			
			m_scorchMarks[idx].startTime = 1e15f;
			
            if (idx < m_numScorchMarks - 1)
            {
                ScorchMarkNode tmp = m_scorchMarks[idx];
                m_scorchMarks[idx] = m_scorchMarks[m_numScorchMarks - 1];
                m_scorchMarks[m_numScorchMarks - 1] = tmp;
            }

			m_numScorchMarks--;
		}
	}
	
	private void RemoveOldestScorchMark()
	{
		if( m_numScorchMarks > 0 )
		{
			byte oldestScorchMarkIdx = 255;
			float oldestStartTime = 1e15f;
			for( int k = 0; k < m_numScorchMarks; k++ )
			{
				if( m_scorchMarks[k].startTime < oldestStartTime )
				{
					oldestScorchMarkIdx = (byte) k;
					oldestStartTime = m_scorchMarks[k].startTime;
				}
			}

            if (oldestScorchMarkIdx != 255)
            {
                RemoveScorchMark(oldestScorchMarkIdx);
            }
		}
	}
	
	public void AddMark( GameObject gameObject )
	{
		if( m_numScorchMarks == MAX_SCORCH_MARKS )
		{
			RemoveOldestScorchMark();
		}
		
		m_scorchMarks[m_numScorchMarks].startTime = Time.time;
		m_scorchMarks[m_numScorchMarks].gameObject = gameObject;
        if (sm_scorchMarkGroup != null)
        {
            gameObject.transform.parent = sm_scorchMarkGroup.transform;
        }
        else
        {
            Debug.Log("Sam: no scorch mark group");
        }
        
        m_numScorchMarks++;
	}


	//------------------------------------------------------
	//  Call this to check that it's ok to place a scorch mark at a certain location,
	//  in terms of being close to the viewer. ie, this will return true if the
	//  mark should be placed.
	//------------------------------------------------------
    public bool RequestScorchMark(Vector3 location)
    {
        if (m_mainCamera == null)
        {
            return true;
        }

        Vector3 forwards = m_mainCamera.transform.forward;
        Vector3 fragToCamera = location - m_mainCamera.transform.position;
        
        float facingDir = Vector3.Dot(forwards, fragToCamera.normalized);

        // the mark is behind the camera - no need to spawn it
        if (facingDir < 0.0f)
        {
            return false;
        }

        // the mark is way off - no need to spawn it
        if (fragToCamera.magnitude > MAX_SPAWN_DISTANCE)
        {
            return false;
        }

        return true;
    }
}
