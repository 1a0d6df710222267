/*
 * Shows a player's profile picture on one of up to three sprite buttons, picked by the kind of
 * user id, then swaps in a downloaded image when it arrives. Init (run from Awake unless already
 * called) records each button's starting texture and hides them all. Load picks the button, shows
 * a placeholder and starts a download on a shared coroutine runner, whose callback applies the
 * texture only for the latest request. Show and Hide toggle visibility around the chosen button.
 */
using UnityEngine;

public class PlatformProfileImage : MonoBehaviour {
	
	protected Texture2D defaultImageSteam = null;
	public UISpriteButton spriteButton { get; protected set; }
	
	public UISpriteButton playerImageButtonSteam = null;
	
	protected Texture2D defaultImageFacebook = null;
	public UISpriteButton playerImageButtonFacebook = null;

	protected Texture2D defaultImageGameCenter = null;
	public UISpriteButton playerImageButtonGameCenter = null;
	
	protected FacebookProfileImage imageLoader = null;

	protected string requestedUserId = null;

	bool initialized = false;
	
	/// <summary>
	/// If Init already ran, the buttons passed to it are kept instead of being overwritten by the
	/// serialized fields.
	/// </summary>
	protected void Awake()
	{
		if (!initialized)
		{
			Init(this.playerImageButtonFacebook, this.playerImageButtonSteam, this.playerImageButtonGameCenter);
		}
	}
	
	public void Init(UISpriteButton facebookImage, UISpriteButton steamImage, UISpriteButton gameCenterImage = null) {
		initialized = true;
		
		// With no button chosen, Show keeps every button hidden until Load picks one.
		spriteButton = null;
		
		this.playerImageButtonFacebook = facebookImage;
		
		if (playerImageButtonFacebook)
		{
			// Requires each given button to carry a UIButton component.
			playerImageButtonFacebook.GetComponent<UIButton>().autoResize = false;
			this.defaultImageFacebook = facebookImage.m_Texture;
		}
		
		this.playerImageButtonSteam = steamImage;
		
		if (playerImageButtonSteam)
		{
			playerImageButtonSteam.GetComponent<UIButton>().autoResize = false;
			this.defaultImageSteam = steamImage.m_Texture;
		}

		this.playerImageButtonGameCenter = gameCenterImage;
		
		if (playerImageButtonGameCenter)
		{
			playerImageButtonGameCenter.GetComponent<UIButton>().autoResize = false;
			this.defaultImageGameCenter = gameCenterImage.m_Texture;
		}

        Hide(); //hide initially
	}
	
	
	public void SetDefaultImages( Texture2D facebookImage, Texture2D steamImage, Texture2D gameCenterImage = null ) {
		defaultImageFacebook = facebookImage;
		defaultImageSteam = steamImage;
		defaultImageGameCenter = gameCenterImage;
	}

	
	
	public void Load(string userId, FacebookProfileImage.CachePolicy cachePolicy = FacebookProfileImage.CachePolicy.CacheTemporary) {
		Load(userId, string.Empty, cachePolicy);
	}
	
	public void Load(string userId, string userImageUrl, FacebookProfileImage.CachePolicy cachePolicy = FacebookProfileImage.CachePolicy.CacheTemporary) {
		Hide();

		// Stored before the empty check, so an empty id still makes any pending download's
		// callback mismatch and be ignored.
		requestedUserId = userId;

		if (string.IsNullOrEmpty(userId))
			return;

		// Game Center and Steam ids fall back to the Facebook button when their own is unassigned,
		// so the Facebook button must be set or the SetTexture below fails.
		if(OOB.IsGameCenterId( userId ))
		{
			if (playerImageButtonGameCenter)
			{
				spriteButton = playerImageButtonGameCenter;
			}
			else
			{
				spriteButton = playerImageButtonFacebook; //use fb image as default
			}
		}
		else if (OOB.IsSteamId(userId))
		{
			if (playerImageButtonSteam)
			{
				spriteButton = playerImageButtonSteam;
			}
			else
			{
				spriteButton = playerImageButtonFacebook; //use fb image as default
			}
		}
		else
		{
			spriteButton = playerImageButtonFacebook;
		}

		spriteButton.SetTexture(FacebookProfileImage.GetDefaultPlayerImage(userId));
		spriteButton.gameObject.SetActive(true);

		if (spriteButton.GetComponent<EZScreenPlacement>() != null)
			spriteButton.GetComponent<EZScreenPlacement>().PositionOnScreen();

		imageLoader = new FacebookProfileImage();
		OOB.GetCoroutineRunner().StartCoroutine(imageLoader.StartDownload(userId, userImageUrl, ApplyDownloadedTexture, cachePolicy));
	}
	
	protected void ApplyDownloadedTexture(Texture2D texture, string userId) {
		// Unity's overloaded null check skips callbacks after the component is destroyed; the id
		// check drops stale results, e.g. Load("A") then Load("B") ignores A's late texture.
		if (this != null && userId == requestedUserId)
			spriteButton.SetTexture(texture);
	}
	
	public void Hide() {
		if (playerImageButtonFacebook) playerImageButtonFacebook.gameObject.SetActive(false);
		if (playerImageButtonSteam) playerImageButtonSteam.gameObject.SetActive(false);
		if (playerImageButtonGameCenter) playerImageButtonGameCenter.gameObject.SetActive(false);
	}
	
	public void Show() {
		// Only the button equal to spriteButton is activated; if it is null, all stay hidden.
		if (playerImageButtonFacebook) playerImageButtonFacebook.gameObject.SetActive(playerImageButtonFacebook == spriteButton);
		if (playerImageButtonSteam) playerImageButtonSteam.gameObject.SetActive(playerImageButtonSteam == spriteButton);
		if (playerImageButtonGameCenter) playerImageButtonGameCenter.gameObject.SetActive(playerImageButtonGameCenter == spriteButton);
	}

	private void OnEnable()
	{
		Show();
	}
}
