using UnityEngine;
using System.Collections.Generic;

// Keeps the race's portal effects and, each frame after the cameras move, turns on the
// picture-in-picture render of the portals near enough to the main camera.
public class PortalManager : MonoBehaviour
{
	private static PortalManager sm_instance = null;

	private List<PortalFx> m_portals = new List<PortalFx>();
	private Camera m_mainCamera = null;
	private RenderTexture m_portalRT = null;

	public static PortalManager GetInstance()
	{
		return sm_instance;
	}

	void Awake()
	{
		sm_instance = this;
	}

	void OnDestroy()
	{
		if (sm_instance == this)
		{
			sm_instance = null;
		}
		if (m_portalRT)
		{
			Destroy(m_portalRT);
		}
	}

	public void Register(PortalFx portal)
	{
		if (!m_portals.Contains(portal))
		{
			m_portals.Add(portal);
		}
	}

	public void Unregister(PortalFx portal)
	{
		m_portals.Remove(portal);
	}

	public Camera GetMainCamera()
	{
		if (m_mainCamera == null)
		{
			m_mainCamera = Camera.main;
		}
		return m_mainCamera;
	}

	public RenderTexture GetPortalRT()
	{
		if (m_portalRT == null)
		{
			m_portalRT = new RenderTexture(Screen.width / 2, Screen.height / 2, 16);
		}
		return m_portalRT;
	}

	// called by the CameraManager once the main camera is placed for the frame
	public void UpdatePortals(Camera camera)
	{
		m_mainCamera = camera;
		foreach (PortalFx portal in m_portals)
		{
			if (portal == null || portal.m_entrancePortal == null)
			{
				continue;
			}
			float dist = Vector3.Distance(portal.m_entrancePortal.transform.position, camera.transform.position);
			portal.SetRenderPortal(dist < portal.m_cullDistance, ref camera);
		}
	}
}
