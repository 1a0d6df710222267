using System;
using System.IO;
using UnityEngine;
using Xunit;

// J5: the garage's mini options switch the music and the sound off and keep the choice in the player's data.
[Collection("engine")]
public class SettingsTests : IDisposable
{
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
		AudioListener.volume = 1f;
		try { Directory.Delete(dir, true); } catch (IOException) { }
	}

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
		panel.SetActive(false);
		oobUIGarageMiniOptions options = panel.AddComponent<oobUIGarageMiniOptions>();
		Transform group = new GameObject("MiniOptions").transform;
		group.parent = panel.transform;
		UIStateToggleBtn sound = Toggle(group, "MiniOptionsAudio", options, "ToggleSoundButtonClicked");
		UIStateToggleBtn musicToggle = Toggle(group, "MiniOptionsMusic", options, "ToggleMusicButtonClicked");
		panel.SetActive(true);
		StandInEngine.RunFrame();
		Assert.True(music.isPlaying);
		Assert.Equal(1, musicToggle.StateNum);

		musicToggle.Press();
		sound.Press();

		Assert.False(music.isPlaying);
		Assert.True(ppd.GetMusicDisabled());
		Assert.True(ppd.GetSfxDisabled());
		Assert.Equal(0f, AudioListener.volume);
	}
}
