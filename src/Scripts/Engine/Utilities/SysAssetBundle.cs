using System;
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

public class SystemAssetBundleDownload	{
	//Name (key) of this asset bundle download, used for lookup
	public string Name { get; protected set; }

	//the asset bundle, only available after it is downloaded, however this starts as null until it is actually downloaded
	public AssetBundle bundle;

	//the download request
	private WWW request;

	//the full URL of the asset bundle being downloaded (this is not the name of the download)
	//see this.Name as our strict-and-preferred method of naming our bundles
	private string fullurl;

	//if true, this bundle download has been completed, whether successfully or unsuccessfully
	public bool downloaded;

	//if true, this asset is being loaded from a local file, so we don't have to kill it as
	//strictly as we do remote files
	private bool okToLoadDirectly;

	//this keeps track of how many different scenes/dependency trees use this bundle, so we know when
	//we can and cannot safely free this bundle
	private int numUsers;


	static bool enableDebugSpew = true;
	//print a debug line, if we want that kind of thing
	void PrintDebug(object message) {
		if (enableDebugSpew)
			Debug.Log(message);
	}

	//constructor for the dowload, this starts the download, which needs to be waited on and checked for failure
	public SystemAssetBundleDownload(string name, string fullurl) {

		if (Application.absoluteURL != null && Application.absoluteURL.IndexOf("file://") == 0 || fullurl != null && fullurl.IndexOf("file://") == 0)
		{
			okToLoadDirectly = true;
		}

		request = new WWW (fullurl);
		PrintDebug("SystemAsset: downloading: " + fullurl + " (okToLoadDirectly=" + okToLoadDirectly + ")");

		Name = name;
		this.fullurl = fullurl;
	}

	public float percentageLoaded {
		get {
			if (downloaded) return 100.0f;
			if (request != null) return request.progress * 100.0f;
			return 0;
		}
	}

	//add a user, this will increment our user count and prevent this from self-terminating
	public void AddUser() {
		numUsers++;
	}

	//remove a user, this will decrement our user count, and free our memory usage when the user count reaches zero
	public void RemoveUser() {
		numUsers--;
		if (numUsers == 0) 
		{
			Unload();
		}
	}

	//use this to wait for the download to complete
	public IEnumerator WaitForDownload(MonoBehaviour parent) {
		//if we're already downloaded, then there's no need to wait
		if (downloaded) yield break;

		bool downloadSuceeded = false;

		//otherwise, lets wait for our download to complete
		if (request != null) {
			PrintDebug("SystemAssetBundleTree: WaitForDownload: " + request.url);

			int stuckCounter = 0;
			while (request != null && request.isDone == false) {
				if (request.progress == 1.0f) {
					//progress could be 100% allegedly, but still be running, therefore the
					//file could have died, we should check for this condition
					stuckCounter++;
					if (request.error != null || stuckCounter >= 250) {
						Debug.LogError ("Download progress is 100%, but request is not finishing. It was probably killed. This is fatal.");
						break;
					}
				}
				yield return null;
			}

			if (request == null) {
				Debug.LogError ("JANE-Request went null - someone else finished this request for us (lets use their status etc)");
				yield break;
			}

			//something went wrong
			if (request.error != null) {
				if (okToLoadDirectly == false) {
					Debug.LogError(request.error);
					Debug.LogError ("This is fatal, we're not ok to load assets directly. " + request.url);

					OOB.BroadcastAll("AssetDownloadFailed", request);

					//clear the request
					request.Dispose();
					request = null;
					yield break;
				}
			} else if (! request.isDone) {
				Debug.LogError ("Bailing because of aborted/stuck download: " + request.url);

				OOB.BroadcastAll("AssetDownloadFailed", request);

				//clear the request
				request.Dispose();
				request = null;

				yield break;
			} else {
				PrintDebug("SystemAsset: downloaded: " + request.url);
				downloadSuceeded = true;
			}

			downloaded = true;

			Debug.Log ("AddBundle " + Name);
			
			//if the download was a success, then lets get our asset bundle to pass onto the main thread
			if (downloadSuceeded) {
				bundle = request.assetBundle;
			}

			//release the download
			request.Dispose();
			request = null;

		} else {
			//if we're using a localized file, then we can just force it to load here without a WWW request
			bundle = AssetBundle.CreateFromFile(fullurl);
			downloaded = true;
			Debug.Log ("Bundle.CreateFromFile: " + fullurl + (bundle == null ? "(failed)" : "(success)"));
		}

		//updates the global singleton class that manages these asset bundles
		SystemAssets.RegisterBundleLoaded (Name, this);

		Debug.Log ("AddBundle done " + Name);

		OOB.MemoryReport ();
	}

	//returns if this asset bundle has been successfully downloaded (local files will be instant)
	public bool IsDownloaded()
	{
		return downloaded;
	}

	public void InstantiateMainAsset() {
		if (bundle && bundle.mainAsset) {
			GameObject go = (GameObject)UnityEngine.Object.Instantiate(bundle.mainAsset);
			go.AddComponent(typeof(SystemResetDontDestroyOnLoadAfterLevelLoad));
			UnityEngine.Object.DontDestroyOnLoad(go);
		}
	}

	private void Unload()
	{
		SystemAssets.MoveBundleToRemoveList(Name, this);
	}
}

//each tree node can require other asset bundles, the requirements are parented under the
//node that needs them, which makes up the tree structure
public class SystemAssetBundleTree : MonoBehaviour {
	//the download associated with this tree, it is null until you call 'Init'
	private SystemAssetBundleDownload download;

	//if true, this tree addes a new scene in addition to the existing scene, whereas if false, we're presumed to
	//be loading a sub-component of an existing scene and attempting to add to that object
	private bool addScene;

	//if true, then this tree instantiates the object as soon as its loaded, and this will stay around until we
	//load a new level
	private bool instantiateMainAsset;

	private bool countTowardsLoadingBarPercentage;
	private bool unloadBundleAfterLoad;
	private bool unloadBundleOnSceneChange;

	public static string lastLoadedLevelName = "none";

	//this is the percentage loaded, the percentage will be consider complete when everything is downloaded
	public float percentageLoaded {
		get {
			float p =  download.percentageLoaded;

			int numTargets = 100;
			foreach (Transform child in base.gameObject.transform) {
				numTargets += 100;
				p += child.GetComponent<SystemAssetBundleTree>().percentageLoaded * 100;
			}

			return p / numTargets;
		}
	}

	public int NumWaitingToDownload {
		get {
			int total = (download.downloaded ? 0 : 1);
			foreach (Transform child in base.gameObject.transform) {
				total += child.GetComponent<SystemAssetBundleTree>().NumWaitingToDownload;
			}
			return total;
		}
	}

	//this initializes the download as started and we can begin working with it
	public void Init(string name, bool addScene, bool countTowardsLoadingBarPercentage, bool instantiateMainAsset, bool unloadBundleAfterLoad, bool unloadBundleOnSceneChange) {
		this.addScene = addScene;
		this.instantiateMainAsset = instantiateMainAsset;
		this.countTowardsLoadingBarPercentage = countTowardsLoadingBarPercentage;
		this.unloadBundleAfterLoad = unloadBundleAfterLoad;
		this.unloadBundleOnSceneChange = unloadBundleOnSceneChange;
		if (!unloadBundleOnSceneChange) {
			this.gameObject.AddComponent<DontDestroyOnLoad>();
		}
		download = SystemAssets.StartDownloadBundle2(name);
	}

	//this adds requirements, known as this bundle type being a dependency of the incoming parent
	public void AddRequirement(SystemAssetBundleTree requirement) {
		if (requirement != null) {
			requirement.transform.parent = base.transform;
		}
	}

	public IEnumerator WaitForDownload() {
		foreach (Transform child in base.gameObject.transform) {
			IEnumerator cr = child.GetComponent<SystemAssetBundleTree>().WaitForDownload();
			while (cr.MoveNext()) {
				yield return cr.Current;
			}
		}
		if (download != null) {
			yield return StartCoroutine(download.WaitForDownload(this));
		}
	}

	public void LoadLevel() {
		Debug.Log ("LoadLevel " + base.name + " waiting: " + NumWaitingToDownload);

		Application.LoadLevel (base.name);
		OOB.MemoryReport ();
		Debug.Log ("UnloadUnusedAssets and GC collect - SYSTIME " + Time.realtimeSinceStartup);
		Resources.UnloadUnusedAssets ();
		System.GC.Collect (100);
		Debug.Log ("Here LoadLevel.................................. " + base.name + " " + NumWaitingToDownload + " SYSTIME " + Time.realtimeSinceStartup);

		LoadDependencies ();
	}

	protected void LoadDependencies() {
		foreach (Transform child in base.gameObject.transform) {
			SystemAssetBundleTree childTree = child.GetComponent<SystemAssetBundleTree>();
			childTree.LoadDependencies();

			if (childTree.addScene) {
				Application.LoadLevelAdditive (childTree.name);
			} else if (childTree.instantiateMainAsset) {
				childTree.InstantiateMainAsset();
			}
		}
	}

	//same as load dependencies, but spread out by yielding
	protected IEnumerator LoadDependenciesAsync() {
		foreach (Transform child in base.gameObject.transform) {
			SystemAssetBundleTree childTree = child.GetComponent<SystemAssetBundleTree>();
			IEnumerator cr = childTree.LoadDependenciesAsync();
			while (cr.MoveNext()) {
				yield return cr.Current;
			}
			Debug.Log ("yield return nothing (where is this?)");

			if (childTree.addScene) {
				Debug.Log ("a" + base.gameObject.name);
				Application.LoadLevelAdditive(childTree.name);
			} else if (childTree.instantiateMainAsset) {
				Debug.Log ("b" + base.gameObject.name);
				childTree.InstantiateMainAsset();
			}
		}
	}

	protected void InstantiateMainAsset() {
		if (instantiateMainAsset) {
			download.InstantiateMainAsset();
		}
	}

	public IEnumerator LoadLevelAsync() {
		OOB.MemoryReport ();
		 
		AsyncOperation async = Application.LoadLevelAsync (base.name);
		yield return async;
	}

	//same as load  async, but waits for all downloads to complete before starting
	public IEnumerator LoadLevelAndWaitForDownloadAsync() 
	{
		yield return StartCoroutine(WaitForDownload());
		Debug.Log ("------------------------------------------------- Wait for download finished");

		yield return StartCoroutine(LoadLevelAsync());

		Debug.Log ("------------------------------------------------- Load level async");
		yield return null;
	}

	//recursively load the dependencies below this level, using the same notation as load level async
	public IEnumerator LoadLevelAdditiveAsync() {
		foreach (Transform child in base.gameObject.transform) {
			SystemAssetBundleTree childTree = child.GetComponent<SystemAssetBundleTree>();
			IEnumerator cr = childTree.LoadLevelAdditiveAsync();
			while (cr.MoveNext()) {
				yield return cr.Current;
			}
			
			if (childTree.addScene) {
				Application.LoadLevelAdditive (childTree.name);
			} else if (childTree.instantiateMainAsset) {
				childTree.InstantiateMainAsset();
			}
		}
	}

	//the download is released by a call to RemoveUser
	public void OnDestroy() {
		if (download != null) {
			SystemAssetBundleDownload oldDownload = download;
			download = null;
			oldDownload.RemoveUser();
		}
	}

}
