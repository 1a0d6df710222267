using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The garage screens as their scenes and prefabs would hold them: the objects the code finds, built here (inactive
// until whole, as a loaded scene is), driven by frames and by pressing the EZ GUI controls.
[Collection("engine")]
public class GarageTests : IDisposable
{
	private readonly string dir;

	public GarageTests()
	{
		StandInEngine.Reset();
		// Each test gets a fresh temporary folder, so no saved profile carries over from another
		// test; Dispose deletes it.
		dir = Path.Combine(Path.GetTempPath(), "garage-tests-" + Guid.NewGuid().ToString("N"));
		StandInSettings.PersistentDataPath = dir;
		// The shipped resources are read from the source tree.
		StandInSettings.ResourcesPath = Path.Combine(AssetsPath(), "Resources");
		int port = GameServerStandIn.Start(0);
		// All three hosts go to the one in-process server, on the port it returned.
		StandInSettings.HostMap = StandInSettings.ParseHostMap(
			"game-server.example=127.0.0.1:" + port + ",files.example=127.0.0.1:" + port + ",game-storage.example=127.0.0.1:" + port);
	}

	public void Dispose()
	{
		StandInEngine.Reset();
		GameServerStandIn.Stop();
		// Null makes the next read fall back to the environment or the default again, since the
		// StandInSettings getters rebuild null values.
		StandInSettings.HostMap = null;
		StandInSettings.PersistentDataPath = null;
		// An IOException on delete leaves the folder behind rather than failing the test.
		try { Directory.Delete(dir, true); } catch (IOException) { }
	}

	private static string AssetsPath([CallerFilePath] string here = "")
	{
		// CallerFilePath is this file's path at compile time, so src/Assets is found two folders
		// up from it; the source tree must be present when the tests run.
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "src", "Assets"));
	}

	// the boot scene's objects, the profile the start creates and the UI camera every screen draws with
	private static PlayerProfileData Boot()
	{
		Assert.NotNull(NetworkManager.Instance);
		PlayerProfileData ppd = new GameObject("PlayerProfileData").AddComponent<PlayerProfileData>();
		// Node leaves a new root inactive, so the camera is switched on here.
		Node(null, "oobUICamera", typeof(Camera), typeof(oobUICamera)).SetActive(true);
		Frames(3);
		return ppd;
	}

	private static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			StandInEngine.RunFrame();
		}
	}

	// An object (path of names) as a scene or prefab holds it; a new root starts inactive so that no message runs
	// before its tree is whole.
	private static GameObject Node(GameObject parent, string path, params Type[] components)
	{
		GameObject go = parent;
		foreach (string name in path.Split('/'))
		{
			// An existing child of that name is reused, so later calls can extend nodes made
			// earlier or add components to them.
			Transform t = go != null ? go.transform.Find(name) : null;
			if (t != null)
			{
				go = t.gameObject;
				continue;
			}
			GameObject child = new GameObject(name);
			// Only the root is made inactive; its children stay active themselves and wake with
			// it.
			if (go == null)
			{
				child.SetActive(false);
			}
			else
			{
				child.transform.parent = go.transform;
			}
			go = child;
		}
		// Components go only on the last node of the path.
		foreach (Type type in components)
		{
			go.AddComponent(type);
		}
		return go;
	}

	// Named children with a control each (a SpriteText for texts; a UIButton otherwise, "name=Method" invoking Method
	// on the given script), and the script's unset public fields of those names pointed at them, as the editor wires them.
	private static GameObject Controls(GameObject go, MonoBehaviour script, params string[] children)
	{
		foreach (string spec in children)
		{
			string[] parts = spec.Split('=');
			// The last path segment names the field: "BuyInfoBox/title" gives "title".
			string leaf = Path.GetFileName(parts[0]);
			// Names read as texts get a SpriteText and all others, such as "Cash", get a UIButton;
			// "control_text" counts as a text because it contains "text".
			bool text = leaf == "title" || leaf == "message" || leaf == "header" || leaf == "description" || leaf.Contains("Label") || leaf.Contains("Text")
				|| leaf.Contains("text") || leaf.Contains("Name") || leaf.Contains("Title");
			GameObject child = Node(go, parts[0], text ? typeof(SpriteText) : typeof(UIButton), typeof(UIPanel), typeof(EZScreenPlacement));
			if (parts.Length > 1)
			{
				child.GetComponent<UIButton>().scriptWithMethodToInvoke = script;
				child.GetComponent<UIButton>().methodToInvoke = parts[1];
			}
			FieldInfo field = script != null ? script.GetType().GetField(leaf, BindingFlags.Public | BindingFlags.Instance) : null;
			// A field already set is left alone, so earlier wiring wins.
			if (field != null && field.GetValue(script) == null)
			{
				// A GameObject field gets the child itself; any other field gets the child's
				// component of the field's type.
				field.SetValue(script, field.FieldType == typeof(GameObject) ? (object)child : child.GetComponent(field.FieldType));
			}
		}
		return go;
	}

	// the script's other unset public EZ GUI fields and objects, each on a child of the field's name
	private static void Wire(MonoBehaviour script)
	{
		foreach (FieldInfo field in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			// An EZ GUI control is a Component type from the assembly of UIButton that has no
			// namespace.
			bool control = field.FieldType.Assembly == typeof(UIButton).Assembly && field.FieldType.Namespace == null && typeof(Component).IsAssignableFrom(field.FieldType);
			if ((control || field.FieldType == typeof(GameObject)) && field.GetValue(script) == null)
			{
				GameObject child = Node(script.gameObject, field.Name, typeof(UIPanel), typeof(EZScreenPlacement));
				// If Node already made the component on that child, it is used; otherwise one is
				// added.
				field.SetValue(script, control ? (object)(child.GetComponent(field.FieldType) ?? child.AddComponent(field.FieldType)) : child);
			}
		}
	}

	// The garage's showroom: the car loader and the vehicle select with its cameras, panels, texts, dots and bars.
	private static oobUIMenuVehicleSelect Showroom()
	{
		GameObject cameraObj = new GameObject("Main Camera"); // the scene's camera, that the cars' audio measures from
		cameraObj.tag = "MainCamera";
		cameraObj.AddComponent<Camera>();
		new GameObject("EnvironmentLighting").AddComponent<EnvironmentLighting>(); // the garage scene's lighting
		GameObject cars = Node(null, "oobUIVehicles", typeof(garsavelUICarSelect));
		GameObject root = Node(null, "VehicleSelect", typeof(oobUIMenuVehicleSelect));
		oobUIMenuVehicleSelect select = root.GetComponent<oobUIMenuVehicleSelect>();
		Node(root, "vehicleCameraA", typeof(Camera));
		Node(root, "vehicleCameraB", typeof(Camera));
		Node(root, "VehicleSelectGuiParent", typeof(UIInteractivePanel), typeof(BoxCollider), typeof(garsavelUIVehicleSelectPanel));
		Controls(root, select, "vehicleNextBKG", "vehiclePrevBKG", "VehicleSelectGuiParent/vehicleViewportBottomRight", "VehicleSelectGuiParent/vehicleViewportTopLeft",
			"VehicleNameIcon/VehicleTypeIcon/typeName", "VehicleNameIcon/VehicleTypeIcon/DescText", "BuyInfoBox/BuyButton/control_text",
			"BuyInfoBox/BuyInfoLockIcon/control_text", "BuyInfoBox/BuyInfoLockIcon/BuyGame", "BuyInfoBox/BuyInfoCashIcon/control_text", "BuyInfoBox/title",
			"BuyInfoBox/description", "VehicleSelectGuiParent/CarDots/0", "VehicleSelectGuiParent/CarDots/1", "VehicleSelectGuiParent/CarDots/2",
			"VehicleSelectGuiParent/CarDots/3", "VehicleSelectGuiParent/CarDots/4", "VehicleSelectGuiParent/CarDots/5", "VehicleSelectGuiParent/CarDots/6",
			"VehicleSelectGuiParent/CarDots/7");
		// Controls above already made parts of these paths; Node finds those nodes and adds the
		// components to them.
		Node(root, "VehicleNameIcon", typeof(SimpleSprite), typeof(UIPanel));
		Node(root, "VehicleNameIcon/vehicleSilhouetteIcon", typeof(UIButton), typeof(UISpriteButton));
		Node(root, "VehicleNameIcon/VehicleTypeIcon", typeof(SimpleSprite), typeof(UIPanel));
		Node(root, "BuyInfoBox/BuyButton", typeof(UIButton), typeof(UIPanel), typeof(EZScreenPlacement));
		Node(root, "BuyInfoBox/BuyInfoLockIcon", typeof(UIButton), typeof(EZScreenPlacement));
		Node(root, "BuyInfoBox/BuyInfoCashIcon", typeof(UIPanel));
		// Wire runs after Controls, so it fills only the fields Controls left unset.
		Wire(select);
		select.carLoader = cars.GetComponent<garsavelUICarSelect>();
		select.vehicleCameraLookatOffset = new Vector3[8];
		// Through the chained assignment both offset fields share one eight-element array, just as
		// the two type-icon fields below share one.
		select.perVehicleCameraYOffset = select.perVehicleCameraDistanceOffset = new float[8];
		select.vehicleSilhouettes = new Texture2D[8];
		select.vehicleTypeIcons = select.vehicleTypeIconsNoDetail = new Texture2D[3];
		select.vehicleIcons = new Material[0];
		// true is needed because the whole tree is still inactive, and inactive objects are
		// otherwise skipped.
		foreach (EZScreenPlacement placement in root.GetComponentsInChildren<EZScreenPlacement>(true))
		{
			// oobUICamera.Instance comes from Boot, which must run before this.
			placement.renderCamera = oobUICamera.Instance.camera;
		}
		// The car loader is switched on before the vehicle select that uses it.
		cars.SetActive(true);
		root.SetActive(true);
		return select;
	}

	// A shop panel of the garage: its upgrade list with the item template, its dots, buttons and texts; beside it the
	// garage's title bar and the shop's texture array.
	private static T Shop<T>(string listField, int dots, string textures) where T : UIPanel
	{
		GameObject garage = Node(null, "oobUIGarage");
		// This title bar sits at the same path Garage builds, but under a root of its own here.
		GameObject bar = Node(garage, "MainMenuButtons/TitleBar", typeof(UIButton), typeof(oobUITitleBar));
		bar.GetComponent<UIButton>().spriteText = Node(bar, "text", typeof(SpriteText), typeof(EZScreenPlacement)).GetComponent<SpriteText>();
		Wire(bar.GetComponent<oobUITitleBar>());
		GameObject images = Node(null, textures, typeof(RaceTextureArray));
		images.GetComponent<RaceTextureArray>().images = new Texture2D[0];
		GameObject shop = Node(null, typeof(T).Name, typeof(EZScreenPlacement), typeof(T));
		Node(shop, "BuyInfoLockIcon");
		for (int i = 0; i < dots; i++)
		{
			Node(shop, "UpgradeSelect/UpgradeDots/" + i, typeof(UIButton), typeof(EZScreenPlacement));
		}
		oobUIHorizontalUpgradeList list = Node(shop, "UpgradeList", typeof(EZScreenPlacement), typeof(oobUIHorizontalUpgradeList)).GetComponent<oobUIHorizontalUpgradeList>();
		list.scrollList = Node(list.gameObject, "ScrollList", typeof(UIScrollList)).GetComponent<UIScrollList>();
		list.listItemTemplate = Node(list.gameObject, "Item", typeof(UIListItemContainer), typeof(oobUIUpgradeListItem));
		oobUIUpgradeListItem item = list.listItemTemplate.GetComponent<oobUIUpgradeListItem>();
		// It is set before Wire, so Wire leaves upgradeImage as it is.
		item.upgradeImage = Node(item.gameObject, "Image", typeof(UIButton), typeof(UISpriteButton)).GetComponent<UISpriteButton>();
		Wire(item);
		// The list reports selection and deselection by calling these methods on the shop object.
		list.gameObjectWithMethodToInvoke = shop;
		list.methodToInvoke = "UpgradeSelected";
		list.deselectMethodToInvoke = "UpgradeDeselected";
		// listField must name a public field of T; otherwise GetField returns null and the call
		// throws.
		typeof(T).GetField(listField).SetValue(shop.GetComponent<T>(), list);
		// Wire comes after the list is assigned, so it does not replace the list with an empty
		// child.
		Wire(shop.GetComponent<T>());
		// Everything is switched on only once all parts are in place, the shop last.
		garage.SetActive(true);
		images.SetActive(true);
		shop.SetActive(true);
		return shop.GetComponent<T>();
	}

	// The garage scene: the main menu with its buttons and panels, the mode panels it finds, the audio, the version text
	// and the showroom.
	private static oobUIGarage Garage()
	{
		// The showroom is built and switched on before the garage scene.
		Showroom();
		GameObject scene = Node(null, "Scene");
		Node(scene, "RaceSelectPanel", typeof(oobUISinglePlayerPanel));
		Node(scene, "TutorialSelectPanel", typeof(oobUISinglePlayerPanel));
		Node(scene, "ChallengeSelectPanel", typeof(oobUIChallengeSelectPanel));
		Node(scene, "ChallengeRaceSelectList", typeof(oobUIChallengeRaceSelectList));
		Node(scene, "oobUIVehicleCustomizePanel", typeof(oobUIVehicleCustomizePanel));
		Node(scene, "MultiplayerMatchSelectPanel", typeof(oobUIMultiplayerMatchSelectPanel));
		Node(scene, "CurrencyPanel", typeof(UIPanel));
		Node(scene, "VersionNumber", typeof(SpriteText));
		Node(scene, "GarageAudio/Over", typeof(AudioSource));
		Node(scene, "GarageAudio/Select", typeof(AudioSource));
		GameObject root = Node(scene, "oobUIGarage", typeof(oobUIGarage));
		oobUIGarage garage = root.GetComponent<oobUIGarage>();
		Node(root, "MainMenuButtons", typeof(UIPanel));
		Node(root, "MainMenuButtons/ProfilePanel", typeof(oobUIProfilePanel));
		Controls(root, garage, "MainMenuButtons/Button_NewMain", "startRacesButtonPanel/Button_TicketCost", "CustomizeSelectPanel/oobUICustomizeFinishes",
			"CustomizeSelectPanel/oobUICustomizeDecals", "CustomizeSelectPanel/oobUICustomizeStripes");
		GameObject bar = Node(root, "MainMenuButtons/TitleBar", typeof(UIButton), typeof(oobUITitleBar));
		bar.GetComponent<UIButton>().spriteText = Node(bar, "text", typeof(SpriteText), typeof(EZScreenPlacement)).GetComponent<SpriteText>();
		Wire(bar.GetComponent<oobUITitleBar>());
		// The garage is wired last, after Controls and the title bar, so only fields still unset
		// get empty children.
		Wire(garage);
		// One activation wakes the whole scene with every part in place.
		scene.SetActive(true);
		return garage;
	}

	// a prefab under its Resources path: the root with a panel, a placement and the script, and its controls
	private static GameObject Prefab(string path, Type script, params string[] children)
	{
		GameObject go = Node(null, Path.GetFileName(path), typeof(UIPanel), typeof(EZScreenPlacement), script);
		Controls(go, (MonoBehaviour)go.GetComponent(script), children);
		// It is registered so that Resources.Load of this path finds it, as J20 loads it.
		Resources.StandInRegister(path, go);
		return go;
	}

	private static bool Press(string path)
	{
		// GameObject.Find gives null for a missing object, so a wrong path throws instead of
		// returning false.
		return GameObject.Find(path).GetComponent<UIButton>().Press();
	}

	private static string Text(string path)
	{
		return GameObject.Find(path).GetComponent<SpriteText>().Text;
	}

	// J16: the race list shows one poster per race, locked when the race is not unlocked; selecting an open race pops
	// its poster out and hands the race to the panel, a locked one is passed over.
	[Fact]
	public void RaceListShowsPostersLockedByRaceAndSelectsOnlyOpenOnes()
	{
		// These are built directly rather than with Node, so each object is active and wakes as
		// its component is added.
		GameObject panelObject = new GameObject("RaceSelectPanel");
		GameObject listObject = new GameObject("RaceSelect");
		listObject.transform.parent = panelObject.transform;
		listObject.AddComponent<EZScreenPlacement>();
		GameObject scrollObject = new GameObject("ScrollList");
		scrollObject.transform.parent = listObject.transform;
		scrollObject.AddComponent<UIScrollList>();
		GameObject template = new GameObject("RaceSelectItem");
		template.transform.parent = panelObject.transform;
		template.AddComponent<UIListItemContainer>();
		oobUIRacelistItem templateItem = template.AddComponent<oobUIRacelistItem>();
		templateItem.lockedIcon = new GameObject("LockIcon");
		templateItem.lockedIcon.transform.parent = template.transform;

		oobUIHorizontalRaceList raceList = listObject.AddComponent<oobUIHorizontalRaceList>();
		raceList.gameObjectWithMethodToInvoke = panelObject;
		raceList.methodToInvoke = "RaceSelected";
		raceList.deselectMethodToInvoke = "RaceDeselected";
		RaceSelectPanelProbe panel = panelObject.AddComponent<RaceSelectPanelProbe>();

		oobUISinglePlayerRaceInfo openRace = new oobUISinglePlayerRaceInfo(Race(10, "race_docks"), true, null, null);
		oobUISinglePlayerRaceInfo lockedRace = new oobUISinglePlayerRaceInfo(Race(11, "race_canyon"), false, null, null);
		oobUIRacelistItem openItem = raceList.AddRace(openRace, null);
		oobUIRacelistItem lockedItem = raceList.AddRace(lockedRace, null);
		Frames(1);

		Assert.Equal(2, raceList.scrollList.Count);
		Assert.False(openItem.locked);
		Assert.True(lockedItem.locked);
		Assert.True(lockedItem.lockedIcon.activeSelf);

		raceList.RaceSelectedNew(openItem);
		Frames(3);
		Assert.True(raceList.CheckIfItemIsSelected(openItem));
		Assert.Same(openRace, panel.Selected);
		// A scale above 1 marks the popped-out poster.
		Assert.True(openItem.transform.localScale.x > 1f);

		raceList.RaceSelectedNew(lockedItem);
		Frames(3);
		Assert.True(raceList.CheckIfItemIsSelected(openItem));
		Assert.Same(openRace, panel.Selected);
	}

	// The race select panel as the list reports to it.
	private class RaceSelectPanelProbe : oobUISinglePlayerPanel
	{
		/// <summary>
		/// selectedRaceItem is what the panel holds; RaceSelected, the method named to the list, is
		/// inherited from oobUISinglePlayerPanel.
		/// </summary>
		public oobUISinglePlayerRaceInfo Selected
		{
			get { return selectedRaceItem; }
		}
	}

	private static Upgrade Race(int id, string assetName)
	{
		Upgrade race = new Upgrade();
		race.id = id;
		race.assetName = assetName;
		race.name = assetName;
		race.type = eUpgradeType.RACE_V2;
		return race;
	}

	// J8: the garage opens on its main menu (home disabled, the shop buttons enabled, the version shown), runs the
	// first-frame action, shows the first-time popup once, and after it finishes its first-run flow
	[Fact]
	public void J8_GarageMainMenuRunsItsFirstRunFlow()
	{
		PlayerProfileData ppd = Boot();
		ppd.GiveInitialCar("oob_Van01_resource");
		bool firstFrame = false;
		bool flowDone = false;
		// These static hooks are set before Garage() builds the scene, so its first frame and its
		// first-run flow can report.
		oobUIGarage.firstFrameAction = () => firstFrame = true;
		oobUIGarage.postInitialFlowAction = () => flowDone = true;
		oobUIGarage garage = Garage();
		Frames(3);

		Assert.True(firstFrame);
		Assert.Equal("s" + ppd.versionNumberString, Text("Scene/VersionNumber"));
		Assert.False(garage.homeButton.controlIsEnabled);
		Assert.True(garage.vehicleUpgradeBarButton.controlIsEnabled);
		Assert.Equal("Welcome to the Garage", Text("Popups/oobUIFirstTimePopup/title"));
		Assert.True(ppd.hasGoneToGarage);
		Assert.False(flowDone);

		Assert.True(Press("Popups/oobUIFirstTimePopup/button1"));
		Frames(6);
		Assert.True(garage.isInitalFlowDone);
		Assert.True(flowDone);
	}

	// J9: the intro popup leads to the car choice; choosing the jeep and confirming gives it as the first car
	[Fact]
	public void J9_FirstCarIsChosenConfirmedAndGiven()
	{
		PlayerProfileData ppd = Boot();
		GameObject screen = Node(null, "InitialCarSelect", typeof(oob_UI_InitialCarSelect));
		Controls(screen, screen.GetComponent<oob_UI_InitialCarSelect>(), "leftPanel", "rightPanel", "header", "VehicleJeep/Button_VH_Right", "VehicleVan/Button_VH_Left");
		screen.SetActive(true);
		Frames(1);

		// GameObject.Find skips inactive objects, so this asserts that leftPanel is hidden until
		// the intro is done.
		Assert.False(GameObject.Find("InitialCarSelect/leftPanel") != null);
		Assert.True(Press("Popups/Intro_Popup/continueButton"));
		// The intro takes two continue presses before the car choice shows.
		Assert.True(Press("Popups/Intro_Popup/continueButton"));
		Assert.True(GameObject.Find("InitialCarSelect/leftPanel").activeSelf);
		Assert.True(Press("InitialCarSelect/VehicleJeep/Button_VH_Right"));
		Assert.Equal(Language.Get("Jeep_Selected"), Text("Popups/VehicleSelectConfirm/title"));
		Assert.True(Press("Popups/VehicleSelectConfirm/button1"));
		Frames(2);

		Assert.Equal("oob_Jeep01_resource", ppd.GetPlayerVehicles()[0].VehicleType);
		Assert.Equal(3, ppd.CurrentPlayer.GetCurrentVehicleId());
		Assert.Null(GameObject.Find("Popups/VehicleSelectConfirm"));
	}

	// J10: the showroom shows the current car as installed, a car beyond the goals or the full game with its lock, a
	// buyable one with its price; a bought car and an owned car shown become the current car. The cars show no damage hull.
	[Fact]
	public void J10_ShowroomShowsLocksSellsACarAndMakesItCurrent()
	{
		// The player is without the full game, so the showroom shows its locks.
		PlayerProfileData ppd = BootWithoutFullGame();
		ppd.GiveInitialCar("oob_Van01_resource");
		oobUIMenuVehicleSelect showroom = Showroom();
		Frames(2);
		// Index 6 is the van, the first car given.
		Assert.Equal(6, showroom.shownVehicleIndex);
		Assert.True(showroom.shownVehicleIsOwned);
		Assert.Equal("Pizzatron", showroom.descriptionBoxTitleText.Text);
		Assert.Empty(GameObject.Find("oobUIVehicles").GetComponentsInChildren<HullFx>()); // garage cars have no damage hull

		// Three steps on from index 6, over eight cars, go to 7, 0 and then 1.
		Assert.True(showroom.vehicleNextButton.Press());
		Assert.True(GameObject.Find("VehicleSelect/BuyInfoBox/BuyInfoLockIcon/BuyGame").activeSelf);
		Assert.True(showroom.vehicleNextButton.Press());
		Assert.Equal("66", Text("VehicleSelect/BuyInfoBox/BuyInfoLockIcon/control_text"));
		Assert.True(showroom.vehicleNextButton.Press());
		Assert.Equal(1, showroom.shownVehicleIndex);
		Assert.False(showroom.shownVehicleIsOwned);
		Assert.Equal("30000", Text("VehicleSelect/BuyInfoBox/BuyInfoCashIcon/control_text"));

		((PlayerData)ppd.CurrentPlayer).coins = 30000;
		Assert.True(Press("VehicleSelect/BuyInfoBox/BuyButton"));
		Assert.Equal(0, ppd.CurrentPlayer.GetCoins());
		Assert.Equal(2, ppd.GetPlayerVehicles().Count);
		Assert.Equal(1, ppd.CurrentPlayer.GetCurrentVehicleId());
		// Stepping back from 1 through 0 and 7 reaches the owned van at 6, which becomes current
		// again.
		for (int i = 0; i < 3; i++)
		{
			Assert.True(showroom.vehiclePrevButton.Press());
		}
		Assert.Equal(6, ppd.CurrentPlayer.GetCurrentVehicleId());
	}

	// the van in the showroom and the upgrade shop open on its speed tab
	private static oobUIUpgradeShop SpeedUpgrades(PlayerProfileData ppd)
	{
		ppd.GiveInitialCar("oob_Van01_resource");
		Showroom();
		oobUIUpgradeShop shop = Shop<oobUIUpgradeShop>("UpgradeSelectList", 8, "UpgradeTextureArray");
		Frames(2);
		shop.SpeedClicked();
		Frames(6);
		return shop;
	}

	// J11: the speed tab lists the car's upgrades; the buy button buys the selected one with enough coins (taken, the
	// upgrade installed on the car), and without them shows the not-enough dialog and buys nothing
	[Fact]
	public void J11_UpgradeShopBuysTheSelectedUpgradeWithEnoughCoinsAndRefusesWithout()
	{
		PlayerProfileData ppd = Boot();
		oobUIUpgradeShop shop = SpeedUpgrades(ppd);
		Upgrade weight = shop.UpgradeSelectList.selectedItem.vehicleUpgrade;
		Assert.Equal("vweight", weight.assetName);
		Assert.Equal(3, shop.UpgradeSelectList.scrollList.Count);

		Assert.True(shop.buyButton.Press());
		Assert.Equal(Language.Get("not_enough_moolah_header"), Text("Popups/oobUIPopupNotEnoughMoolah/title"));
		Assert.Null(ppd.FindInUnlockedUpgrades(weight));

		((PlayerData)ppd.CurrentPlayer).coins = 2000;
		Assert.True(shop.buyButton.Press());
		Assert.Equal(500, ppd.CurrentPlayer.GetCoins());
		Assert.True(ppd.FindInUnlockedUpgrades(weight).isPurchased);
		Assert.True(ppd.GetPlayerVehicles()[0].Upgrade_speed_Weight);
	}

	// an upgrade beyond the player's goals is shown locked with the goals still to reach, for a player without the full game
	[Fact]
	public void AnUpgradeBeyondTheGoalsIsShownLockedWithTheGoalsToReach()
	{
		PlayerProfileData ppd = BootWithoutFullGame();
		oobUIUpgradeShop shop = SpeedUpgrades(ppd);
		// Two steps right from the weight upgrade land on the exhaust.
		Assert.True(shop.rightArrow.Press());
		Assert.True(shop.rightArrow.Press());
		Frames(3);
		oobUIUpgradeListItem exhaust = shop.UpgradeSelectList.selectedItem;
		Assert.Equal("vexhaust", exhaust.vehicleUpgrade.assetName);
		Assert.True(exhaust.locked);
		Assert.Equal("5", exhaust.numberOfGoalToUnlock.Text);
	}

	// a race of the full game started without it opens the paywall instead
	[Fact]
	public void AFullGameRaceOpensThePaywallInsteadOfLoading()
	{
		PlayerProfileData ppd = BootWithoutFullGame();
		SinglePlayer.StartSinglePlayerRaceByRaceInfo(new oobUISinglePlayerRaceInfo(ppd.GetUpgradeByAssetName("race_volcano"), true, null, null));
		Frames(2);
		Assert.NotNull(GameObject.Find("paywall"));
	}

	// J12: the weapon shop opens on its time bomb tab and sells the selected weapon upgrade the same way
	[Fact]
	public void J12_WeaponShopBuysTheSelectedWeaponUpgradeWithEnoughCoins()
	{
		PlayerProfileData ppd = Boot();
		ppd.GiveInitialCar("oob_Van01_resource");
		Showroom();
		garsavelUIWeaponShop shop = Shop<garsavelUIWeaponShop>("WeaponSelectList", 10, "WeaponTextureArray");
		Frames(2);
		shop.TimeBombClicked();
		Frames(6);
		Upgrade bomb = shop.WeaponSelectList.selectedItem.vehicleUpgrade;
		Assert.Equal("wbomblvl2", bomb.assetName);

		((PlayerData)ppd.CurrentPlayer).coins = bomb.purchaseCost;
		Assert.True(shop.buyButton.Press());
		Assert.Equal(0, ppd.CurrentPlayer.GetCoins());
		Assert.True(ppd.FindInUnlockedUpgrades(bomb).isPurchased);
		Assert.True(GameObject.Find("VehicleSelect/installedPanel").activeSelf);
	}

	// J14: cash to coins is refused without the cash (a popup, nothing converted) and converts with it; buying cash
	// through Steam gives nothing, its micro-transaction is never authorised
	[Fact]
	public void J14_CashToCoinsNeedsTheCashAndASteamPurchaseGivesNothing()
	{
		PlayerProfileData ppd = Boot();
		GameObject currency = Node(null, "CurrencyPanel", typeof(oobUICurrency));
		Controls(currency, currency.GetComponent<oobUICurrency>(), "PlayerTitle", "PlayerName", "Coins", "Cash");
		Controls(Node(currency, "CashToCoinsPopup", typeof(UIPanel), typeof(oobUICashToCoinsPopup)), null, "selection1", "selection2", "cancel", "background");
		currency.SetActive(true);
		Frames(1);

		currency.GetComponent<oobUICurrency>().ShowCashToCoinsPopup();
		Assert.True(Press("CurrencyPanel/CashToCoinsPopup/selection1"));
		Assert.Equal("NOT ENOUGH CASH", Text("Popups/oobUIPopup/title"));
		// button2 declines the popup, so no coins are converted.
		Assert.True(Press("Popups/oobUIPopup/button2"));
		Frames(2);
		Assert.Equal(0, ppd.CurrentPlayer.GetCoins());

		((PlayerData)ppd.CurrentPlayer).cash = 10;
		Assert.True(Press("CurrencyPanel/CashToCoinsPopup/selection1"));
		Assert.Equal("CASH TO COINS?", Text("Popups/oobUIPopup/title"));
		Assert.True(Press("Popups/oobUIPopup/button1"));
		Frames(2);
		Assert.Equal(10000, ppd.CurrentPlayer.GetCoins());
		// "Cash" is not a text name to Controls, so it is a UIButton and its text is read from
		// there.
		Assert.Equal("0", GameObject.Find("CurrencyPanel/Cash").GetComponent<UIButton>().Text);

		garsavelUIPurchaseMoolah.GetInstance().Show();
		Assert.True(Press("garsavelUIPurchaseMoolah/option1/buy"));
		Frames(2);
		Assert.Equal(0, ppd.CurrentPlayer.GetCash());
		Assert.Null(GameObject.Find("garsavelUIPurchaseComplete"));
	}

	// a player of the web game, where the full game is bought (a new Steam player has it from the start)
	private static PlayerProfileData BootWithoutFullGame()
	{
		PlayerProfileData ppd = Boot();
		((PlayerData)ppd.CurrentPlayer).hasFullGame = false;
		return ppd;
	}

	// J15: the paywall counts its view and drops its debug purchase button; buying the game from it leaves the game unpaid
	[Fact]
	public void J15_PaywallBuyGameLeavesTheGameUnpaid()
	{
		PlayerProfileData ppd = BootWithoutFullGame();
		oobUIPaywall.CreatePaywallPopup();
		Frames(1);

		Assert.Equal(1, ((PlayerData)ppd.CurrentPlayer).GetNumPaywallViews());
		Assert.Null(GameObject.Find("paywall/Debug_Purchase"));
		Assert.True(Press("paywall/mainScreen/BuyGame"));
		Frames(2);
		Assert.False(ppd.CurrentPlayer.GetHasFullGame());
		Assert.True(Press("paywall/Quit"));
		Frames(2);
		Assert.Null(GameObject.Find("paywall"));
	}

	// J20: the level-up popup after a race that levelled the player shows the new level, the points to the next one
	// and the level's coin bonus, and closes on its button
	[Fact]
	public void J20_LevelUpPopupShowsTheNewLevelAndItsBonus()
	{
		PlayerProfileData ppd = Boot();
		ppd.GiveInitialCar("oob_Jeep01_resource");
		RaceResults results = new RaceResults();
		results.raceName = "race_islandintro";
		results.vehicle = "oob_Jeep01_resource";
		results.position = 1;
		results.time = 80f;
		ppd.RaceFinishedSendToServer(results);
		int level = ppd.CurrentPlayer.GetXpLevel();
		Assert.True(ppd.xpJustLevelled);

		GameObject prefab = Prefab("UI/Common/oobUILevelUpPopup", typeof(oobUILevelUpPopup), "title", "message", "button1",
			"Group_Level_Title/Label_LevelTitle", "Group_NextLevel/Label_NextPointsNeeded", "Group_Bonus/Label_BonusAmount");
		GameObject popup = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("UI/Common/oobUILevelUpPopup"));
		// Instantiate appends "(Clone)" to the name, as FxTests shows; the plain name lets the
		// "Popups/oobUILevelUpPopup" paths below match.
		popup.name = "oobUILevelUpPopup";
		popup.GetComponent<oobUILevelUpPopup>().DoTheSetup(ppd);

		Assert.Equal("Level " + (level + 1) + ": " + Language.Get(ppd.experienceLevels[level].name), Text("Popups/oobUILevelUpPopup/Group_Level_Title/Label_LevelTitle"));
		// The bonus grows by 700 a level: level 2 gives 7000 + 1400 = 8400.
		Assert.Equal((7000 + 700 * level).ToString(), Text("Popups/oobUILevelUpPopup/Group_Bonus/Label_BonusAmount"));
		Assert.True(Press("Popups/oobUILevelUpPopup/button1"));
		Frames(2);
		Assert.False(oobUIPopup.AnyPopupsOpen());
	}

	// J21: a popup from its prefab shows its title with its one button and closes on it; a message box shows and hides
	[Fact]
	public void J21_PopupClosesOnItsButtonAndAMessageBoxShowsAndHides()
	{
		Boot();
		oobUIGarage.ShowWifiOrCableRequiredDialog();
		Assert.True(oobUIPopup.AnyPopupsOpen());
		Assert.Equal("Wi-Fi required", Text("Popups/oobUIPopup/title"));
		// Find misses an inactive or absent object, so this one-button popup shows no second
		// button.
		Assert.False(GameObject.Find("Popups/oobUIPopup/button2") != null);
		Assert.True(Press("Popups/oobUIPopup/button1"));
		Frames(2);
		Assert.False(oobUIPopup.AnyPopupsOpen());

		oobUIMessageBox box = oobUIMessageBox.Load();
		// The box is hidden first, so that Display is what shows it.
		box.Hide();
		box.Display("Get ready", 5f);
		Assert.True(box.gameObject.activeSelf);
		Assert.Equal("Get ready", box.message.Text);
		box.Hide();
		Assert.False(box.gameObject.activeSelf);
	}
}
