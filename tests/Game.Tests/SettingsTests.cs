/*
 * Tests that drive the garage's mini options and the settings menu through button presses, then
 * check what reaches the audio, the screen, the quality level and the player's data. Each test
 * resets the engine, points the persistent-data path at a new temporary folder and maps the game
 * server's hostname to a freshly started local server. Buttons are wired by a target script and a
 * method name, and a press calls that method. Dispose sets volume, resolution and quality back to
 * fixed values, because the engine keeps them from one test to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// J5: the garage's mini options switch the music and the sound off and keep the choice in the player's data, and take
// the window to full screen and back to its size; the settings menu from its prefab applies quality and screen changes,
// lists the credits and deletes the savegame.
[Collection("engine")]
public class SettingsTests : IDisposable
{
	/// <summary>
	/// Each test instance gets its own folder, which the constructor installs and Dispose deletes.
	/// </summary>
	private readonly string dir = Path.Combine(Path.GetTempPath(), "settings-tests-" + Guid.NewGuid().ToString("N"));

	public SettingsTests()
	{
		StandInEngine.Reset();
		StandInSettings.PersistentDataPath = dir;
		int port = GameServerStandIn.Start(0);
		StandInSettings.HostMap = StandInSettings.ParseHostMap("game-server.example=127.0.0.1:" + port);
	}

	public void Dispose()
	{
		StandInEngine.Reset();
		GameServerStandIn.Stop();
		StandInSettings.HostMap = null;
		StandInSettings.PersistentDataPath = null;
		// These values undo what the tests change: the volume the sound toggle drops to 0, the
		// fullscreen resolution and the quality level.
		AudioListener.volume = 1f;
		Screen.SetResolution(1280, 720, false);
		QualitySettings.SetQualityLevel(3);
		try { Directory.Delete(dir, true); } catch (IOException) { }
	}

	/// <summary>
	/// Builds a toggle under the given group that calls the named method on the handler when it is
	/// pressed.
	/// </summary>
	private static UIStateToggleBtn Toggle(Transform options, string name, MonoBehaviour handler, string method)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = options;
		UIStateToggleBtn toggle = go.AddComponent<UIStateToggleBtn>();
		toggle.scriptWithMethodToInvoke = handler;
		toggle.methodToInvoke = method;
		return toggle;
	}

	[Fact]
	public void MiniOptionsTurnMusicAndSoundOffAndStoreIt()
	{
		new GameObject("NetManager").AddComponent<NetworkManager>();
		PlayerProfileData ppd = new GameObject("PlayerProfileData").AddComponent<PlayerProfileData>();
		StandInEngine.RunFrame();
		Assert.True(ppd.isDataReady);
		AudioSource music = new GameObject("FrontendMusic").AddComponent<FrontendMusicBody>().audio;

		GameObject panel = new GameObject("GarageMiniOptions");
		// The panel stays inactive until both toggles are children of it, so its components run
		// only once the buttons exist.
		panel.SetActive(false);
		oobUIGarageMiniOptions options = panel.AddComponent<oobUIGarageMiniOptions>();
		Transform group = new GameObject("MiniOptions").transform;
		group.parent = panel.transform;
		UIStateToggleBtn sound = Toggle(group, "MiniOptionsAudio", options, "ToggleSoundButtonClicked");
		UIStateToggleBtn musicToggle = Toggle(group, "MiniOptionsMusic", options, "ToggleMusicButtonClicked");
		panel.SetActive(true);
		StandInEngine.RunFrame();
		Assert.True(music.isPlaying);
		// After the first frame the music toggle is in state 1, matching the music that is
		// playing.
		Assert.Equal(1, musicToggle.StateNum);

		musicToggle.Press();
		sound.Press();

		Assert.False(music.isPlaying);
		Assert.True(ppd.GetMusicDisabled());
		Assert.True(ppd.GetSfxDisabled());
		// Turning the sound off sets the global listener volume to 0, which Dispose puts back to
		// 1.
		Assert.Equal(0f, AudioListener.volume);
	}

	[Fact]
	public void MiniOptionsFullscreenButtonEntersFullscreenAndLeavesItForTheWindowSize()
	{
		// The window starts at 1280x720, so leaving fullscreen has a size to return to; fullscreen
		// itself comes up 1920 wide.
		Screen.SetResolution(1280, 720, false);
		oobUIManager.Load(oobUICamera.Instance.camera); // as the garage's Awake does
		GameObject panel = new GameObject("GarageMiniOptions");
		panel.AddComponent<UIPanelManager>();
		oobUIGarageMiniOptions options = panel.AddComponent<oobUIGarageMiniOptions>();
		UIButton fullscreen = new GameObject("FullscreenButton").AddComponent<UIButton>();
		fullscreen.scriptWithMethodToInvoke = options;
		fullscreen.methodToInvoke = "ToggleFullscreenButtonClicked";
		StandInEngine.RunFrame();

		fullscreen.Press();
		StandInEngine.RunFrame();
		Assert.True(Screen.fullScreen);
		Assert.Equal(1920, Screen.width);
		fullscreen.Press();
		StandInEngine.RunFrame();
		Assert.False(Screen.fullScreen);
		Assert.Equal(1280, Screen.width);
		// The third press is checked without running a frame, so entering fullscreen must take
		// effect during the press itself.
		fullscreen.Press();
		Assert.True(Screen.fullScreen);
	}

	private static void Press(oobUISettingsMenu menu, string path)
	{
		// Passing the path as the assert message makes a failed press name the button that did not
		// respond.
		Assert.True(menu.transform.Find(path).GetComponent<UIButton>().Press(), path);
	}

	[Fact]
	public void SettingsMenuAppliesQualityAndScreenListsCreditsAndDeletesTheSavegame()
	{
		new GameObject("NetManager").AddComponent<NetworkManager>();
		PlayerProfileData ppd = new GameObject("PlayerProfileData").AddComponent<PlayerProfileData>();
		StandInEngine.RunFrame();
		List<string> exceptions = new List<string>();
		// Collects every exception logged while the menu applies settings; the test asserts that
		// none occurred.
		Logger.Instance.RegisterLogHandler((text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); });
		oobUIManager.Load(oobUICamera.Instance.camera); // as the garage's Awake does
		oobUISettingsMenu menu = oobUISettingsMenu.GetInstance();
		menu.OpenSettingsMenu(null); // as the garage's Esc does
		StandInEngine.RunFrame();

		Press(menu, "settingsButtons/button_Controls");
		Assert.True(menu.screenButtonsParent.gameObject.activeSelf);
		Press(menu, "screenButtons/button_QualityLeft");
		// One step right shows 1024 x 768, and two steps left from there show 1920 x 1080.
		Press(menu, "screenButtons/button_ScreenResRight");
		Assert.Equal("1024 x 768", menu.ScreenResolutionDisplayText.Text);
		Press(menu, "screenButtons/button_ScreenResLeft");
		Press(menu, "screenButtons/button_ScreenResLeft");
		Assert.Equal("1920 x 1080", menu.ScreenResolutionDisplayText.Text);
		Press(menu, "screenButtons/button_Fullscreen");
		Press(menu, "apply");
		// After apply, quality level 2 is both active in QualitySettings and saved under the
		// "Quality" player pref.
		Assert.Equal(2, QualitySettings.GetQualityLevel());
		Assert.Equal(2, PlayerPrefs.GetInt("Quality"));
		Assert.Equal(1920, Screen.width);
		Assert.True(Screen.fullScreen);
		StandInEngine.RunFrame(); // the UI camera's resolution watcher tells every screen
		Assert.Equal("1920 x 1080", menu.ScreenResolutionDisplayText.Text);
		Assert.Empty(exceptions);

		Press(menu, "continue"); // Back
		Press(menu, "settingsButtons/button_Credits");
		Assert.Equal(1, menu.creditsList.Count);
		Assert.Equal("Carnage Racing team", menu.creditsList.GetItem(0).transform.Find("PlayerName").GetComponent<SpriteText>().Text);

		Press(menu, "continue");
		// Deleting the save takes two presses: the settings button opens a confirmation group, and
		// that group's own button does the delete.
		Press(menu, "settingsButtons/button_DeleteSave");
		Press(menu, "deleteSaveButtons/button_DeleteSave");
		StandInEngine.RunFrame();
		Assert.False(PlayerPrefs.HasKey("Quality"));
		Assert.Equal("garsavel_BootSteam", Application.loadedLevelName);
		// Unity's overloaded equality makes a destroyed component compare equal to null, so this
		// checks that loading the boot scene destroyed the profile object.
		Assert.True(ppd == null);
	}
}
