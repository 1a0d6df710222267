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
		Application.RegisterLogCallbackThreaded((c, st, t) => { if (t == LogType.Exception) Console.WriteLine("EXC " + c + "\n" + st); });//DEBUG
		dir = Path.Combine(Path.GetTempPath(), "garage-tests-" + Guid.NewGuid().ToString("N"));
		StandInSettings.PersistentDataPath = dir;
		StandInSettings.ResourcesPath = Path.Combine(AssetsPath(), "Resources");
		int port = GameServerStandIn.Start(0);
		StandInSettings.HostMap = StandInSettings.ParseHostMap(
			"game-server.example=127.0.0.1:" + port + ",files.example=127.0.0.1:" + port + ",game-storage.example=127.0.0.1:" + port);
	}

	public void Dispose()
	{
		StandInEngine.Reset();
		GameServerStandIn.Stop();
		try { Directory.Delete(dir, true); } catch (IOException) { }
	}

	private static string AssetsPath([CallerFilePath] string here = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "src", "Assets"));
	}

	// the boot scene's objects, the profile the start creates and the UI camera every screen draws with
	private static PlayerProfileData Boot()
	{
		new GameObject("NetManager").AddComponent<NetworkManager>();
		PlayerProfileData ppd = new GameObject("PlayerProfileData").AddComponent<PlayerProfileData>();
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
			Transform t = go != null ? go.transform.Find(name) : null;
			if (t != null)
			{
				go = t.gameObject;
				continue;
			}
			GameObject child = new GameObject(name);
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
			string leaf = Path.GetFileName(parts[0]);
			bool text = leaf == "title" || leaf == "message" || leaf == "header" || leaf.Contains("Label") || leaf.Contains("Text") || leaf.Contains("Name")
				|| leaf.Contains("Title");
			GameObject child = Node(go, parts[0], text ? typeof(SpriteText) : typeof(UIButton));
			if (parts.Length > 1)
			{
				child.GetComponent<UIButton>().scriptWithMethodToInvoke = script;
				child.GetComponent<UIButton>().methodToInvoke = parts[1];
			}
			FieldInfo field = script != null ? script.GetType().GetField(leaf, BindingFlags.Public | BindingFlags.Instance) : null;
			if (field != null && field.GetValue(script) == null)
			{
				field.SetValue(script, field.FieldType == typeof(GameObject) ? (object)child : child.GetComponent(field.FieldType));
			}
		}
		return go;
	}

	// a prefab under its Resources path: the root with a panel, a placement and the script, and its controls
	private static GameObject Prefab(string path, Type script, params string[] children)
	{
		GameObject go = Node(null, Path.GetFileName(path), typeof(UIPanel), typeof(EZScreenPlacement), script);
		Controls(go, (MonoBehaviour)go.GetComponent(script), children);
		Resources.StandInRegister(path, go);
		return go;
	}

	private static void Popup()
	{
		Prefab("UI/Common/oobUIPopup", typeof(oobUIPopup), "title", "message", "button1", "button2");
	}

	private static bool Press(string path)
	{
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
		Assert.True(openItem.transform.localScale.x > 1f);

		raceList.RaceSelectedNew(lockedItem);
		Frames(3);
		Assert.True(raceList.CheckIfItemIsSelected(openItem));
		Assert.Same(openRace, panel.Selected);
	}

	// The race select panel as the list reports to it.
	private class RaceSelectPanelProbe : oobUISinglePlayerPanel
	{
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

	// J9: the intro popup leads to the car choice; choosing the jeep and confirming gives it as the first car
	[Fact]
	public void J9_FirstCarIsChosenConfirmedAndGiven()
	{
		PlayerProfileData ppd = Boot();
		Prefab("UI/Common/Intro_Popup", typeof(oobUIPopup), "continueButton", "Button_Speech_Cover_Left", "Button_Speech_Cover", "Button_HotCar",
			"Label_TextTop_Girl", "Label_TextBottom_Girl", "Label_TextTop", "Label_TextBottom", "Label_Welcome");
		Prefab("UI/Common/Intro_VehicleSelectConfirm", typeof(oobUIPopup), "title", "message", "button1", "button2", "Vehicle_Jeep_Logo", "Vehicle_Van_Logo");
		GameObject screen = Node(null, "InitialCarSelect", typeof(oob_UI_InitialCarSelect));
		Controls(screen, screen.GetComponent<oob_UI_InitialCarSelect>(), "leftPanel", "rightPanel", "header", "VehicleJeep/Button_VH_Right", "VehicleVan/Button_VH_Left");
		screen.SetActive(true);
		Frames(1);

		Assert.False(GameObject.Find("InitialCarSelect/leftPanel") != null);
		Assert.True(Press("Popups/Intro_Popup/continueButton"));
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

	// J14: cash to coins is refused without the cash (a popup, nothing converted) and converts with it; buying cash
	// through Steam gives nothing, its micro-transaction is never authorised
	[Fact]
	public void J14_CashToCoinsNeedsTheCashAndASteamPurchaseGivesNothing()
	{
		PlayerProfileData ppd = Boot();
		Popup();
		GameObject currency = Node(null, "CurrencyPanel", typeof(oobUICurrency));
		Controls(currency, currency.GetComponent<oobUICurrency>(), "PlayerTitle", "PlayerName", "Coins", "Cash");
		Controls(Node(currency, "CashToCoinsPopup", typeof(UIPanel), typeof(oobUICashToCoinsPopup)), null, "selection1", "selection2", "cancel", "background");
		currency.SetActive(true);
		Frames(1);

		currency.GetComponent<oobUICurrency>().ShowCashToCoinsPopup();
		Assert.True(Press("CurrencyPanel/CashToCoinsPopup/selection1"));
		Assert.Equal("NOT ENOUGH CASH", Text("Popups/oobUIPopup/title"));
		Assert.True(Press("Popups/oobUIPopup/button2"));
		Frames(2);
		Assert.Equal(0, ppd.CurrentPlayer.GetCoins());

		((PlayerData)ppd.CurrentPlayer).cash = 10;
		Assert.True(Press("CurrencyPanel/CashToCoinsPopup/selection1"));
		Assert.Equal("CASH TO COINS?", Text("Popups/oobUIPopup/title"));
		Assert.True(Press("Popups/oobUIPopup/button1"));
		Frames(2);
		Assert.Equal(10000, ppd.CurrentPlayer.GetCoins());
		Assert.Equal("0", GameObject.Find("CurrencyPanel/Cash").GetComponent<UIButton>().Text);

		garsavelUIPurchaseMoolah moolah = Prefab("UI/UIFrontEnd/garsavelUIPurchaseMoolah", typeof(garsavelUIPurchaseMoolah), "blocker", "Buy1=PurchaseOption1",
			"Label1", "Label2", "Label3", "Label4", "Label5", "Label6")
			.GetComponent<garsavelUIPurchaseMoolah>();
		moolah.itemTitle = moolah.itemAmountGivenText = moolah.itemPriceText = moolah.itemCurrencyCodeText = moolah.GetComponentsInChildren<SpriteText>(true);
		garsavelUIPurchaseMoolah.GetInstance().Show();
		Assert.True(Press("garsavelUIPurchaseMoolah/Buy1"));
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
		GameObject prefab = Prefab("UI/Common/oobUIPayWallIphone4", typeof(oobUIPaywall), "mainScreen", "friendsScreen", "facebookButton",
			"BuyGame=BuyGameClicked", "Quit=QuitClicked", "Debug_Purchase=Debug_PurchaseClicked");
		oobUIPaywall.CreatePaywallPopup();
		Frames(1);

		Assert.Equal(1, ((PlayerData)ppd.CurrentPlayer).GetNumPaywallViews());
		Assert.Null(GameObject.Find("paywall/Debug_Purchase"));
		Assert.True(Press("paywall/BuyGame"));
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
		popup.name = "oobUILevelUpPopup";
		popup.GetComponent<oobUILevelUpPopup>().DoTheSetup(ppd);

		Assert.Equal("Level " + (level + 1) + ": " + Language.Get(ppd.experienceLevels[level].name), Text("Popups/oobUILevelUpPopup/Group_Level_Title/Label_LevelTitle"));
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
		Popup();
		oobUIGarage.ShowWifiOrCableRequiredDialog();
		Assert.True(oobUIPopup.AnyPopupsOpen());
		Assert.Equal("Wi-Fi required", Text("Popups/oobUIPopup/title"));
		Assert.False(GameObject.Find("Popups/oobUIPopup/button2") != null);
		Assert.True(Press("Popups/oobUIPopup/button1"));
		Frames(2);
		Assert.False(oobUIPopup.AnyPopupsOpen());

		Prefab("UI/Common/oobUIMessageBox", typeof(oobUIMessageBox), "message");
		oobUIMessageBox box = oobUIMessageBox.Load();
		box.Hide();
		box.Display("Get ready", 5f);
		Assert.True(box.gameObject.activeSelf);
		Assert.Equal("Get ready", box.message.Text);
		box.Hide();
		Assert.False(box.gameObject.activeSelf);
	}
}
