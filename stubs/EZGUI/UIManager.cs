// Stand-in for EZ GUI's UIManager (with the game's UIScaleFactor and texture remapper additions): the singleton, its cameras and pointer listeners; it polls no real input — the host and tests deliver pointer events with DispatchPointer or the controls' Press/SendInput.
using UnityEngine;

[System.Serializable]
public class EZCameraSettings
{
	public Camera camera;
	public LayerMask mask = -1;
	public float rayDepth = float.PositiveInfinity;
}

public class UIManager : MonoBehaviour
{
	public delegate void PointerInfoDelegate(POINTER_INFO ptr);
	public delegate bool TextureRemapDelegate(Material sharedMaterial);

	protected static UIManager s_Instance;

	public static float UIScaleFactor = 1f;
	public static TextureRemapDelegate textureRemapper;

	public EZCameraSettings[] uiCameras = new EZCameraSettings[] { new EZCameraSettings() };
	public bool blockInput;

	protected PointerInfoDelegate mouseTouchListeners;

	public static UIManager instance
	{
		get
		{
			if (s_Instance == null)
				s_Instance = (UIManager)Object.FindObjectOfType(typeof(UIManager));
			return s_Instance;
		}
	}

	public static bool Exists()
	{
		return s_Instance != null;
	}

	protected virtual void Awake()
	{
		if (s_Instance == null)
			s_Instance = this;
		UIScaleFactor = DetermineUIScaleFactor();
	}

	protected virtual void Start()
	{
	}

	protected virtual void OnDestroy()
	{
		if (s_Instance == this)
			s_Instance = null;
	}

	protected virtual float DetermineUIScaleFactor()
	{
		return 1f;
	}

	public void AddMouseTouchPtrListener(PointerInfoDelegate del)
	{
		mouseTouchListeners += del;
	}

	public void RemoveMouseTouchPtrListener(PointerInfoDelegate del)
	{
		mouseTouchListeners -= del;
	}

	// For the host and tests: one pointer event, given to the listeners and then to its target control unless input is blocked.
	public void DispatchPointer(POINTER_INFO ptr)
	{
		if (mouseTouchListeners != null)
			mouseTouchListeners(ptr);
		if (!blockInput && ptr.targetObj != null)
			ptr.targetObj.OnInput(ptr);
	}
}
