/*
 * Keeps the garage's small sound, music and fullscreen controls in step with the player's saved
 * preferences. Awake caches the music player and the child toggles. Start, and personal-data
 * change events, call RefreshData to push the stored settings onto the toggles, the listener
 * volume and the music. The click handlers write a toggle's new state back to the profile. Toggle
 * state 0 means off and 1 means on throughout.
 */
using UnityEngine;

public class oobUIGarageMiniOptions : MonoBehaviour
{
  private bool fullScreen;
  private PlayerProfileData playerProfileData;
  private FrontendMusicBody musicComponent;
  private UIStateToggleBtn audioToggle;
  private UIStateToggleBtn musicToggle;
  private UIButton facebookLoginButton;

  private void Awake()
  {
    // Only the first music component found is used; with none, the music toggle has no effect on
    // playback.
    Object[] sceneObjectsOfType = Object.FindSceneObjectsOfType(typeof (FrontendMusicBody));
    if (sceneObjectsOfType != null && sceneObjectsOfType.Length > 0)
      this.musicComponent = sceneObjectsOfType[0] as FrontendMusicBody;
    Transform audioTransform = this.transform.Find("MiniOptions/MiniOptionsAudio");
    if (audioTransform != null)
      this.audioToggle = audioTransform.GetComponent<UIStateToggleBtn>();
    Transform musicTransform = this.transform.Find("MiniOptions/MiniOptionsMusic");
    if (musicTransform != null)
      this.musicToggle = musicTransform.GetComponent<UIStateToggleBtn>();
    Transform facebookTransform = this.transform.Find("FacebookLogin");
    if (facebookTransform == null)
      return;
    this.facebookLoginButton = facebookTransform.GetComponent<UIButton>();
  }

  private void Start()
  {
    this.RefreshData();
  }

  private void onPlayerDataChanged(OnPlayerDataChangedParams dataChangedParam)
  {
    if (!dataChangedParam.playerPersonalDataChanged)
      return;
    this.RefreshData();
  }

  private void RefreshData()
  {
    this.fullScreen = UnityEngine.Screen.fullScreen;
    GameObject gameObject = GameObject.Find("PlayerProfileData");
    if (gameObject != null)
      this.playerProfileData = gameObject.GetComponent<PlayerProfileData>();
    // The profile object is looked up again on every refresh, and nothing is applied until it
    // reports its data ready.
    if (this.playerProfileData == null || !this.playerProfileData.isDataReady)
      return;
    bool musicDisabled = this.playerProfileData.GetMusicDisabled();
    bool sfxDisabled = this.playerProfileData.GetSfxDisabled();
    if (this.audioToggle != null)
      this.audioToggle.SetToggleState(sfxDisabled ? 0 : 1);
    if (this.musicToggle != null)
      this.musicToggle.SetToggleState(musicDisabled ? 0 : 1);
    // Sound effects are muted through the global listener volume, which scales all audio heard
    // through the listener, music included.
    UnityEngine.AudioListener.volume = sfxDisabled ? 0.0f : 1f;
    if (this.musicComponent != null)
      this.musicComponent.SetDisabled(musicDisabled);
  }

  private void ToggleFullscreenButtonClicked()
  {
    this.fullScreen = !this.fullScreen;
    GameObject.Find("oobUICamera").GetComponent<ResolutionWatcher>().ToggleFullScreen();
    this.GetComponent<UIPanelManager>().BringInImmediate("NewsTicker");
  }

  private void ToggleMusicButtonClicked()
  {
    // The toggle's state is read as already switched by the click, so 0 means the user just turned
    // music off. Without a music component the method returns before the choice reaches the
    // profile.
    bool musicDisabled = this.musicToggle.StateNum == 0;
    if (!this.musicComponent)
      return;
    this.musicComponent.SetDisabled(musicDisabled);
    if (!this.playerProfileData)
      return;
    this.playerProfileData.SetMusicDisabled(musicDisabled);
  }

  private void ToggleSoundButtonClicked()
  {
    bool sfxDisabled = this.audioToggle.StateNum == 0;
    UnityEngine.AudioListener.volume = sfxDisabled ? 0.0f : 1f;
    if (!this.playerProfileData)
      return;
    this.playerProfileData.SetSfxDisabled(sfxDisabled);
  }
}
