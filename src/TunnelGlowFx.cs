using System;
using UnityEngine;

public class TunnelGlowFx : MonoBehaviour
{
	public GameObject m_Location;
	public float m_FadeScale = 0.01f;
	public float m_MaxAlpha = 0.25f;
	public float m_pullForward;
	public float m_pullScale = 0.1f;
	public Color m_TintColor;

	// Use this for initialization
	protected void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	public void OnWillRenderObject()
	{
		Camera currentCamera = Camera.current;
		
		if (!currentCamera)
			return;	
		
		// nothing to do without a tunnel location
		if (!m_Location)
			return;

		// do nothing if the camera is behind the tunnel entrance.
		Vector3 camDirection = currentCamera.transform.forward;
		Vector3 camToTunnel = m_Location.transform.position - currentCamera.gameObject.transform.position;
		
		if (Vector3.Dot(camDirection, camToTunnel) <= 0.0f)
			return;	

		// get horizontal distance from camera to tunnel entrance.
			
		Vector3 camPos = currentCamera.transform.position;
		Vector3 tunnelPos = m_Location.transform.position;

		camPos.y = 0.0f;
		tunnelPos.y = 0.0f;

		float tunnelEntrancewidth = 2.0f;			// roughly about 2 meters (center of tunnel)
		
		float camDistanceToTunnel = (Vector3.Magnitude(camPos - tunnelPos)) - tunnelEntrancewidth;
		float FadeIn = Mathf.Clamp((camDistanceToTunnel * m_FadeScale), 0, Mathf.Max(m_MaxAlpha, 0));
		float thepull = Mathf.Clamp((camDistanceToTunnel * m_pullScale), 0, 1);

		// this scoots the glow effect forward a little.
		
		Vector3 cameraToLocation = m_Location.transform.position - currentCamera.transform.position;
		cameraToLocation.Normalize();
		cameraToLocation.x *= m_pullForward * thepull;
		cameraToLocation.y *= m_pullForward * thepull;
		cameraToLocation.z *= m_pullForward * thepull;

		renderer.material.SetFloat("_FadeOut", FadeIn);
		renderer.material.SetColor("_TintColor", m_TintColor);
		renderer.material.SetVector("_Offset", cameraToLocation);
	}
}
