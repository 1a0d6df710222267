using UnityEngine;


public class SelfDeactivate : MonoBehaviour
{
    int m_frameTimeout;
    
	// Use this for initialization
	void Awake ()
    {
        m_frameTimeout = 20;
	}
	
	// Update is called once per frame
	void Update ()
    {
        m_frameTimeout--;
        if (m_frameTimeout < 1)
        {
            gameObject.SetActive(false);
        }
	}
}
