/*
 * Static helpers used across the game. Scene-wide work goes through Object.FindObjectsOfType, so
 * broadcasts and camera setup reach only the objects it finds at the time of the call. Two hidden
 * CoroutineRunner objects are made on demand: one is lost on level load and one is kept. The
 * preload list holds loaded assets until MakePreloadGroup replaces it. The rest are stateless
 * checks and maths.
 */
using UnityEngine;
using System.Collections.Generic;

// The game's shared helpers: environment, device class, broadcasts, camera setup,
// coroutine runners, preloading and small maths/string helpers.
public static class OOB
{
	public enum Environment
	{
		DEV,
		PROD
	}

	// set by PlayerProfileData on boot (DEV for debug builds)
	public static Environment environment = Environment.PROD;

	// ordered from the weakest to the strongest device
	public enum DeviceGfxPerformance
	{
		Q0_Low_NonRetina,
		Q1_Medium_NonRetina,
		Q2_Medium_Retina,
		Q3_High_Retina,
		Q4_High_NonRetina,
		Q5_PC
	}

	/// <summary>
	/// This exponent goes to shaders through SetGamma, and LinearToGamma raises values to 1 / 2.2
	/// with it.
	/// </summary>
	private const float GAMMA = 2.2f;

	private static CoroutineRunner coroutineRunner;
	private static CoroutineRunner coroutineRunnerDontDestroy;

	private static List<Object> preloadGroup = new List<Object>();

	// runs coroutines for objects that are not MonoBehaviours
	public class CoroutineRunner : MonoBehaviour
	{
	}

	//----------------------------------------------------------------
	// device
	//----------------------------------------------------------------
	public static DeviceGfxPerformance GetDeviceGfxPerformance()
	{
		// Every non-handheld device counts as PC. Handhelds are graded by quality level and by
		// whether the longer screen side reaches 960 pixels; for example, quality 2 at 1136x640
		// gives Q3_High_Retina.
		if (SystemInfo.deviceType != DeviceType.Handheld)
		{
			return DeviceGfxPerformance.Q5_PC;
		}

		bool retina = Mathf.Max(Screen.width, Screen.height) >= 960;
		int quality = QualitySettings.GetQualityLevel();
		if (quality <= 0)
		{
			return DeviceGfxPerformance.Q0_Low_NonRetina;
		}
		if (quality == 1)
		{
			return retina ? DeviceGfxPerformance.Q2_Medium_Retina : DeviceGfxPerformance.Q1_Medium_NonRetina;
		}
		return retina ? DeviceGfxPerformance.Q3_High_Retina : DeviceGfxPerformance.Q4_High_NonRetina;
	}

	// returns true if the texture limit changed
	public static bool SetTextureLimit(int limit, bool reloadNow)
	{
		// The comparison comes before the assignment, so the result reflects the old limit.
		bool changed = QualitySettings.masterTextureLimit != limit;
		QualitySettings.masterTextureLimit = limit;
		return changed;
	}

	public static void SetGamma()
	{
		Shader.SetGlobalFloat("_Gamma", GAMMA);
	}

	public static float LinearToGamma(float value)
	{
		// Negative values are clamped to 0 first; for example, 0.5 becomes about 0.73.
		return Mathf.Pow(Mathf.Max(value, 0.0f), 1.0f / GAMMA);
	}

	public static Color LinearToGamma(Color color)
	{
		// Alpha is left linear.
		return new Color(LinearToGamma(color.r), LinearToGamma(color.g), LinearToGamma(color.b), color.a);
	}

	public static void MemoryReport()
	{
		Debug.Log("MemoryReport: managed heap " + (System.GC.GetTotalMemory(false) / 1024) + " KB, SYSTIME " + Time.realtimeSinceStartup);
	}

	public static void ToggleCloth(bool enable)
	{
		foreach (Object obj in Object.FindObjectsOfType(typeof(Cloth)))
		{
			((Cloth)obj).enabled = enable;
		}
	}

	public static void CreateDevObjects()
	{
		HudFrameRateDisplay.Create();
		DebugCarValuesDisplay.Create();
	}

	//----------------------------------------------------------------
	// messages
	//----------------------------------------------------------------
	public static void BroadcastAll(string message)
	{
		BroadcastAll(message, null);
	}

	// sends the message to every object in the scene
	public static void BroadcastAll(string message, object arg)
	{
		// The array is taken once before sending, so objects created by a receiver are not
		// reached. DontRequireReceiver lets objects without the method pass without an error.
		foreach (Object obj in Object.FindObjectsOfType(typeof(GameObject)))
		{
			GameObject go = obj as GameObject;
			if (go)
			{
				go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public static void BroadcastChildren(GameObject go, string message, object arg)
	{
		go.BroadcastMessage(message, arg, SendMessageOptions.DontRequireReceiver);
	}

	//----------------------------------------------------------------
	// cameras
	//----------------------------------------------------------------
	public static void SetCameraToAllChildren(this GameObject go, Camera cam)
	{
		// Inactive children are included, and each behaviour gets the camera through SetCamera.
		foreach (MonoBehaviour behaviour in go.GetComponentsInChildren<MonoBehaviour>(true))
		{
			SetCamera(behaviour, cam);
		}
	}

	public static void SetCameraToAllSceneIUseCameras(Camera cam)
	{
		foreach (Object obj in Object.FindObjectsOfType(typeof(MonoBehaviour)))
		{
			SetCamera(obj as MonoBehaviour, cam);
		}
	}

	private static void SetCamera(MonoBehaviour behaviour, Camera cam)
	{
		// The types are checked in this order, so a behaviour that is both IUseCamera and a sprite
		// type is set once, through IUseCamera. Anything else, null included, is left alone.
		if (behaviour is IUseCamera)
		{
			((IUseCamera)behaviour).SetCamera(cam);
		}
		else if (behaviour is SpriteRoot)
		{
			((SpriteRoot)behaviour).SetCamera(cam);
		}
		else if (behaviour is SpriteText)
		{
			((SpriteText)behaviour).SetCamera(cam);
		}
	}

	//----------------------------------------------------------------
	// objects
	//----------------------------------------------------------------
	public static void EnableGameObjectAndChildren(this GameObject go, bool enable)
	{
		// Sets the active state on the object and on every descendant, not only on the root.
		go.SetActiveRecursively(enable);
	}

	// moves the object, and the parts of it that share its layer, to the named layer
	public static void SetObjectLayerToType(GameObject go, string layerName)
	{
		int layer = LayerMask.NameToLayer(layerName);
		// An unknown layer name is logged, and every layer stays as it was.
		if (layer < 0)
		{
			Debug.LogWarning("SetObjectLayerToType: no layer named " + layerName);
			return;
		}

		// Only objects on the root's old layer move, so a child on another layer keeps its layer.
		// Inactive children are included.
		int oldLayer = go.layer;
		foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
		{
			if (t.gameObject.layer == oldLayer)
			{
				t.gameObject.layer = layer;
			}
		}
	}

	public static Transform FindBone(Transform root, string boneName)
	{
		if (root == null)
		{
			return null;
		}
		if (root.name == boneName)
		{
			return root;
		}
		// The search is depth-first, parent before children, and returns the first match in that
		// order.
		foreach (Transform child in root)
		{
			Transform found = FindBone(child, boneName);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	// finds T on the named child (searched through the whole hierarchy), or anywhere below go if no name is given
	public static T FindComponent<T>(GameObject go, string childName) where T : Component
	{
		if (go == null)
		{
			return null;
		}
		if (string.IsNullOrEmpty(childName))
		{
			// This search includes go itself.
			return go.GetComponentInChildren<T>();
		}
		Transform child = FindBone(go.transform, childName);
		return (child != null) ? child.GetComponent<T>() : null;
	}

	public static string GetNetworkViewDesc(GameObject go)
	{
		if (go == null)
		{
			return "(null)";
		}
		NetworkView view = go.GetComponent<NetworkView>();
		if (view == null)
		{
			return go.name + " (no NetworkView)";
		}
		// Builds a one-line description for logs.
		return go.name + " viewID=" + view.viewID + " owner=" + view.owner + (view.isMine ? " (mine)" : string.Empty);
	}

	public static void SetOverAndClickAudioToAllChildren(GameObject go, AudioSource overSound, AudioSource clickSound)
	{
		foreach (UIButton button in go.GetComponentsInChildren<UIButton>(true))
		{
			button.soundOnOver = overSound;
			button.soundOnClick = clickSound;
		}
	}

	public static void GiveSpeedBoost(CarSim sim, float speed)
	{
		// Nothing happens for a car without a Rigidbody.
		Rigidbody body = sim.rigidbody;
		if (body == null)
		{
			return;
		}
		// Keeps the current direction of travel. Below a speed of 0.1 (0.01 squared) the car's
		// forward is used instead, since a near-zero velocity gives no usable direction.
		Vector3 direction = (body.velocity.sqrMagnitude > 0.01f) ? body.velocity.normalized : sim.transform.forward;
		body.velocity = direction * speed;
	}

	//----------------------------------------------------------------
	// coroutine runners
	//----------------------------------------------------------------
	// destroyed with the current level
	public static MonoBehaviour GetCoroutineRunner()
	{
		// Unity's null check also catches a runner destroyed with its level, so a fresh one is
		// made.
		if (!coroutineRunner)
		{
			GameObject go = new GameObject("OOBCoroutineRunner");
			go.hideFlags = HideFlags.HideInHierarchy;
			coroutineRunner = go.AddComponent<CoroutineRunner>();
		}
		return coroutineRunner;
	}

	// kept through level loads
	public static MonoBehaviour GetCoroutineRunnerDontDestroy()
	{
		if (!coroutineRunnerDontDestroy)
		{
			GameObject go = new GameObject("OOBCoroutineRunnerDontDestroy");
			go.hideFlags = HideFlags.HideInHierarchy;
			coroutineRunnerDontDestroy = go.AddComponent<CoroutineRunner>();
			Object.DontDestroyOnLoad(go);
		}
		return coroutineRunnerDontDestroy;
	}

	//----------------------------------------------------------------
	// preloading
	//----------------------------------------------------------------
	// starts a new group: the assets preloaded before it are no longer held
	public static void MakePreloadGroup()
	{
		preloadGroup = new List<Object>();
	}

	// loads the asset now and holds it in the current preload group
	public static GameObject PreloadAsset(string path)
	{
		// A failed load is logged and not added to the group.
		GameObject asset = SystemAssets.Load(path) as GameObject;
		if (asset == null)
		{
			Debug.LogWarning("PreloadAsset: could not load " + path);
			return null;
		}
		preloadGroup.Add(asset);
		return asset;
	}

	//----------------------------------------------------------------
	// user ids
	//----------------------------------------------------------------
	public static bool IsSteamId(string id)
	{
		// A Steam id here is exactly 17 ASCII digits with a fixed prefix.
		return id != null && id.Length == 17 && id.StartsWith("7656119") && IsNumber(id);
	}

	public static bool IsGameCenterId(string id)
	{
		return id != null && id.StartsWith("G:");
	}

	public static bool IsFacebookId(string id)
	{
		// Any other all-digit id counts as Facebook, so the Steam check must stay stricter than
		// this one.
		return !string.IsNullOrEmpty(id) && IsNumber(id) && !IsSteamId(id);
	}

	private static bool IsNumber(string s)
	{
		// Only ASCII digits pass. An empty string passes too, which IsFacebookId rules out
		// beforehand.
		foreach (char c in s)
		{
			if (c < '0' || c > '9')
			{
				return false;
			}
		}
		return true;
	}

	//----------------------------------------------------------------
	// maths and strings
	//----------------------------------------------------------------
	public static float saturate(float x)
	{
		return Mathf.Clamp01(x);
	}

	public static float Smoothstep(float edge0, float edge1, float x)
	{
		// Equal edges would divide by zero, so the curve becomes a step at edge0.
		if (edge1 == edge0)
		{
			return (x < edge0) ? 0.0f : 1.0f;
		}
		float t = saturate((x - edge0) / (edge1 - edge0));
		// Example: edges 0 and 1 with x 0.25 give t = 0.25, and 0.0625 * 2.5 = 0.15625.
		return t * t * (3.0f - 2.0f * t);
	}

	// true if needle occurs in haystack
	public static bool strstr(string haystack, string needle)
	{
		// Case-sensitive ordinal search. A null on either side gives false, and an empty needle
		// gives true.
		return haystack != null && needle != null && haystack.IndexOf(needle, System.StringComparison.Ordinal) >= 0;
	}

	public static bool strstr2(this string haystack, string needle)
	{
		return strstr(haystack, needle);
	}
}
