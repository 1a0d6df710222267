/*
 * Runs the first-car selection screen. Awake wires up cameras, child panels and viewport corner
 * markers, and makes sure an FxManager exists. Start checks the player profile and then queues
 * asset downloads. A profile that already owns a vehicle goes straight to the tutorial race;
 * otherwise the selection GUI is shown. Each frame resizes the viewport, handles arrow-key
 * browsing over three indices and decays a spin velocity. The static isTransitioning flag, set
 * when the selection changes, blocks browsing, rotation and silhouette creation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("GARSAVEL UI/garsavelUISelectFirstCar")]
public class oobUISelectFirstCar : MonoBehaviour
{	
	private const int LEFT = 0;
	private const int CENTER = 1;
	private const int RIGHT = 2;
	
	private bool popupCheck = false;
	
	private Camera[] 				vehicleCameras;
	public float	 			vehicleCameraDistance = 10f;
	public float 				vehicleCameraHeight = 2.2f;
	public Vector3	 			vehicleCameraLookatOffset;
	public float				vehicleCameraDefaultYaw;
	public float				vehicleCameraDefaultPitch;

	public Vector3				vehicleLookatOffset = new Vector3(0, 1f, 0);
	oob_UI_InitialCarSelect		carLoader;
	
	/// <summary>
	/// Ranges over 0 to 2, wraps in both directions, and starts at 1.
	/// </summary>
	private int					shownVehicleIndex = 1; // used to track which ship should be shown

	garsavelUIInitialVehicleSelectPanel	vehicleSelectGuiPanel;
	
	public static float				transitionTime;

	EZScreenPlacement				vehicleViewportBottomRight;
	EZScreenPlacement				vehicleViewportTopLeft;

	PlayerProfileData			playerProfileData;

	enum LAYOUT
	{
		NOTSTARTED = 0,
		MAIN,
		CUSTOMIZE,
		UPGRADE,
		HIDDEN
	}
	
	LAYOUT 						currentLayout;
	/// <summary>
	/// Static, so it is shared by every instance; within this class only Start clears it after a
	/// selection change sets it.
	/// </summary>
	public static bool 			isTransitioning = false;
	
	public Vector4				m_blueColor			= new Vector4((36.0f / 255.0f), (100 / 255.0f), (138 / 255.0f), 1);
	private GameObject[]		m_ghostCar			= new GameObject[6];
	private GhostCar[]			m_ghostScript		= new GhostCar[2];
	private float 				m_carRotation;
	private float 				m_rotationVelocity;
	
	/////////////////////////////////////////////////////////////////////////////////////
	//
	void Awake()
	{
		vehicleCameras 					= transform.GetComponentsInChildren<Camera>();
		
		// Both start at 330, so Update applies a decaying spin over the first frames.
		m_carRotation = m_rotationVelocity = 330f;
		
		carLoader						= transform.FindChild("garsavelUISelectedThree").GetComponent("oob_UI_InitialCarSelect") as oob_UI_InitialCarSelect;
		
		shownVehicleIndex				= 1;	
		
		vehicleSelectGuiPanel			= transform.GetComponentInChildren<garsavelUIInitialVehicleSelectPanel>();
		
		vehicleViewportBottomRight		= transform.Find("UIDragToSpinPanel/vehicleViewportBottomRight").GetComponent<EZScreenPlacement>();
		vehicleViewportTopLeft			= transform.Find("UIDragToSpinPanel/vehicleViewportTopLeft").GetComponent<EZScreenPlacement>();		

		LoadingSpinner.ShowIfLoaded();
		
		FxManager fx_manager = FxManager.GetInstance();
		// An existing FxManager has its scene effects forgotten. Otherwise a new one is created,
		// flagged as in the garage and told to preload resources.
		if (fx_manager != null)
		{
			fx_manager.ForgetSceneFx();
		}
		else
		{
			GameObject fxmanager_go = new GameObject("FxManager");
			fxmanager_go.AddComponent("FxManager");
			fx_manager = FxManager.GetInstance();
			if (fx_manager != null)
			{
				fx_manager.m_inGarage = true;
				fx_manager.PreloadResources();
			}
		}
	}
	
	/////////////////////////////////////////////////////////////////////////////////////
	//
	IEnumerator Start ()
	{
		isTransitioning = false;
		
		SizeVehicleCameraViewport();
		
		GameObject playerProfileDataObject = GameObject.Find("PlayerProfileData");
		if (playerProfileDataObject != null)
		{
			OnPlayerDataChangedParams dataChangedParam = new OnPlayerDataChangedParams();
			dataChangedParam.vehicleDataChanged = true;
			dataChangedParam.playerPersonalDataChanged = true;
			// Runs the profile check at once, as if both vehicle and personal data had changed.
			onPlayerDataChanged(dataChangedParam);
		}
		// The downloads start two seconds after Start; only the first bundle is passed true.
		yield return new WaitForSeconds(2f);
		// TOP 3 DOWNLOADS
		SystemAssets.StartDownloadBundle("Level_Island", 	true);
		SystemAssets.StartDownloadBundle("garsavel_RaceCommon", 	false);
		SystemAssets.StartDownloadBundle("Tutorial_race_1", false);
	}
	
	void CreateSilhouetteCar()
	{
		if(carLoader == null)
		{
			return;
		}
		
		// Existing ghost cars are destroyed before the layer is set on slots 0 and 1.
		DestroySilhouetteCar();
		
		// make sure the object tree is all set to the Vehicle layer.
		OOB.SetObjectLayerToType(m_ghostCar[0], "Vehicle");
		OOB.SetObjectLayerToType(m_ghostCar[1], "Vehicle");
	}
	
	void DestroySilhouetteCar()
	{
		for(int vIdx = 0; vIdx < 2; vIdx++)
		{
			if(m_ghostCar[vIdx] != null)
			{
				Destroy(m_ghostCar[vIdx]);
				m_ghostCar[vIdx] = null;
			}
		}
	}
	
	private void PointCameraAtVehicle(Camera cam, int vehicleIndex)
	{
		// Both parameters are ignored; the only effect is RotateVehicle(0), which zeroes the spin
		// unless a transition is in progress.
		RotateVehicle(0);	// 0 - y rotation
	}
	
	void ShowInitialPopup()
	{
		Object firstTimePopupPrefab = SystemAssets.Load("UI/Common/garsavelUIWelcomeToCarnagePopup");
		GameObject temppopup = Instantiate(firstTimePopupPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity) as GameObject;
		// The popup survives scene loads and is renamed to match its prefab path.
		temppopup.AddComponent<DontDestroyOnLoad>();
		temppopup.name = "garsavelUIWelcomeToCarnagePopup";
		temppopup.GetComponent<garsavelUIWelcomeToCarnagePopup>().DoTheSetup();
		popupCheck = true;
		m_carRotation = 330.0f;
	}

	void Update()
	{
		// While a transition is in progress no silhouette is recreated; after it ends, creation is
		// attempted on any frame where slot 0 is empty.
		if(m_ghostCar[0] == null && isTransitioning == false)
		{
			CreateSilhouetteCar();
		}		
		
		// Resized every frame so the GUI extents follow the placement markers.
		SizeVehicleCameraViewport();
		
		if(!isTransitioning)
		{
			if (Input.GetKeyDown(KeyCode.RightArrow))
			{
				IncreaseVehicleSelection();	
			}
			if (Input.GetKeyDown(KeyCode.LeftArrow))
			{
				DecreaseVehicleSelection();	
			}
		}
		if(Mathf.Abs(m_rotationVelocity) > 0.01F)
		{
			// The decay is per frame, not per second. From 330 the speed falls below 0.01 after 47
			// frames, so the spin time depends on the frame rate.
			m_rotationVelocity *= 0.8F;
			
			RotateVehicleInternal(m_rotationVelocity * Time.deltaTime);
		}
		else
		{
			m_rotationVelocity = 0.0F;
		}
	}
	
	public void onPlayerDataChanged(OnPlayerDataChangedParams dataChangedParam)
	{
		if(!carLoader)
		{
			return;
		}
		
		GameObject playerProfileDataObject = GameObject.Find("PlayerProfileData");
		if (playerProfileDataObject != null)
		{
			playerProfileData = playerProfileDataObject.GetComponent<PlayerProfileData>();
		}
		
		// we need to see vehicle /race selection screens in the Unity editor, and in the web player.
		// for the web player, are not going to launch race automatically.
		// if the player already has a vehicle, launch the tutorial race.
		if(oob_UI_InitialCarSelect.testThisScreen)
		{
			// Test mode shows the selection screen even when the player already owns vehicles.
			shownVehicleIndex = 1;
			VehicleIndexChangedUpdateGui();			
		}
		else if (playerProfileData != null && 
				 playerProfileData.GetPlayerVehicles() != null && playerProfileData.GetPlayerVehicles().Count > 0 )
		{
			// we know that the player has a car is recent version of the game!!!
			List<Upgrade>		tempUpdates = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>().GetUpgradesByAssetName("Tutorial_race_1");

			// An owned vehicle skips selection and loads the tutorial race in single-player mode;
			// this is abandoned if no upgrade is found for that asset name.
			if(tempUpdates == null)
			{
				return;
			}

			Upgrade TutorialRace = tempUpdates[0];

			SinglePlayer.singlePlayerMode = true;
			SinglePlayer.CreateIfRunningSinglePlayer();
			SinglePlayer.instance.SetUpRaceGoals(TutorialRace.id, -1, -1, -1, -1, -1);

			SinglePlayer.LoadRaceWithLoadingScreen(TutorialRace.assetName);
		
		}
		else
		{
			// With no profile found or no vehicles, the screen shows index 1.
			shownVehicleIndex = 1;
			VehicleIndexChangedUpdateGui();			
		}
	}
	
	void SizeVehicleCameraViewport()
	{
		Vector3 brCorner	= vehicleViewportBottomRight.gameObject.transform.position;
		Vector3 tlCorner	= vehicleViewportTopLeft.gameObject.transform.position;
		
		// The swaps leave tlCorner with the smaller x and y and brCorner with the larger. For
		// example, tl (1,4) and br (5,1) become tl (1,1) and br (5,4).
		if(brCorner.x < tlCorner.x)
		{
			float tmp	= brCorner.x;
			brCorner.x	= tlCorner.x;
			tlCorner.x	= tmp;
		}
		if(brCorner.y < tlCorner.y)
		{
			float tmp	= brCorner.y;
			brCorner.y	= tlCorner.y;
			tlCorner.y	= tmp;
		}
		
		vehicleSelectGuiPanel.SetExtents(tlCorner, brCorner );
	}
	
	public void StartButtonClicked()
	{
	}
	
	public void IncreaseVehicleSelection()
	{
		if(isTransitioning == true)
		{
			return;
		}		

		shownVehicleIndex += 1;
		// Wraps forward, so 2 becomes 0; DecreaseVehicleSelection wraps 0 to 2.
		if(shownVehicleIndex > (2))
		{
			shownVehicleIndex = 0;
		}
		// Starts a transition, stops the spin and removes the silhouettes; browsing stays blocked
		// until isTransitioning is cleared.
		isTransitioning = true;
		transitionTime	= 0;

		m_rotationVelocity	= 0;
		DestroySilhouetteCar();
	}

	public void DecreaseVehicleSelection()
	{
		if(isTransitioning == true)
		{
			return;
		}		
		
		shownVehicleIndex -= 1;
		if(shownVehicleIndex < (0))
		{
			shownVehicleIndex = 2;
		}
		isTransitioning = true;
		transitionTime	= 0;

		m_rotationVelocity = 0;
		DestroySilhouetteCar();
	}	
	
	public void SetSelectedVehicleByIndex(int index)
	{
	}
	
	public void SetSelectedVehicle(GameObject go)
	{
		DestroySilhouetteCar();
	}
	
	public void ChangeShownVehicleIndex(int newIndex)
	{
		shownVehicleIndex = newIndex;
		VehicleIndexChangedUpdateGui();
	}
	
	private void VehicleIndexChangedUpdateGui()
	{
		// Does nothing until profile data is loaded and ready; the first call that passes moves
		// the layout from NOTSTARTED to MAIN.
		if(playerProfileData == null || !playerProfileData.isDataReady)
		{
			return;
		}
		
		if (currentLayout == LAYOUT.NOTSTARTED)
		{
			TransitionToMainLayout();
		}
		
		PointCameraAtVehicle(vehicleCameras[0], 1);
		PointCameraAtVehicle(vehicleCameras[1], 1);
		DestroySilhouetteCar();		
	}

	public void RotateVehicle(float yRotation = 0)
	{

		if(isTransitioning == true)
		{
			return;
		}
		
		// The stored value becomes the spin that Update keeps decaying and applying after input
		// stops.
		m_rotationVelocity = yRotation;
		
		RotateVehicleInternal(yRotation * Time.deltaTime);
	}
	
	public void StopVehicleRotation()
	{
		if(isTransitioning == true)
		{
			return;
		}
		
		m_rotationVelocity = 0;
		
		RotateVehicleInternal(0);
	}
	
	private void RotateVehicleInternal(float yRotation = 0)
	{
	}

	public void TransitionToMainLayout()
	{
		currentLayout = LAYOUT.MAIN;
		vehicleCameras[0].enabled = true;
		vehicleCameras[1].enabled = true;
		vehicleSelectGuiPanel.TransitionToMainLayout();
	}
	
	public void TransitionToCustomizationLayout()
	{
		currentLayout = LAYOUT.CUSTOMIZE;
		vehicleCameras[0].enabled = true;
		vehicleCameras[1].enabled = true;
	}
	
	public void TransitionToUpgradeLayout()
	{
		currentLayout = LAYOUT.UPGRADE;
		vehicleCameras[0].enabled = true;
		vehicleCameras[1].enabled = true;
	}
	
	public void Dismiss()
	{
		currentLayout = LAYOUT.HIDDEN;
		vehicleCameras[0].enabled = false;
		vehicleCameras[1].enabled = false;
		vehicleSelectGuiPanel.Dismiss();
		
		// Relies on playerProfileData having been set by onPlayerDataChanged, and sends the index
		// currently shown.
		playerProfileData.SendCurrentVehicleChangeToServer(shownVehicleIndex);
	}
	
}
