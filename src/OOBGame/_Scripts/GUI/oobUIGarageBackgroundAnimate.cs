/*
 * Sizes a garage background sprite, its tiled woodgrain overlay and its side borders to the screen
 * in UI units. Awake caches the sprites and turns off pixel-perfect and auto-resize, so sizes set
 * by hand are kept. Start hands the stored camera to all children. SetCamera, also reached through
 * the IUseCamera members, recomputes every size from the current screen.
 */
using UnityEngine;

public class oobUIGarageBackgroundAnimate : MonoBehaviour, IUseCamera
{
  private SimpleSprite sprite;
  private Camera spriteCamera;
  private SimpleSprite tiledOverlay;
  private SimpleSprite tiledBorderLeft;
  private SimpleSprite tiledBorderRight;
  public float scrollSpeedX = 3f;
  public float scrollSpeedY = 5f;

  private void Awake()
  {
    this.sprite = this.GetComponent<SimpleSprite>();
    this.spriteCamera = this.sprite.RenderCamera;
    this.sprite.pixelPerfect = false;
    this.sprite.autoResize = false;
    this.tiledOverlay = this.transform.FindChild("Woodgrain").GetComponent<SimpleSprite>();
    this.tiledOverlay.pixelPerfect = false;
    this.tiledOverlay.autoResize = false;
    this.tiledBorderLeft = this.transform.FindChild("borderLeft").GetComponent<SimpleSprite>();
    // Each border is made as wide as one full UV span of its texture, and only its height follows
    // the screen later.
    this.tiledBorderLeft.width = this.tiledBorderLeft.pixelsPerUV.x;
    this.tiledBorderLeft.pixelPerfect = false;
    this.tiledBorderLeft.autoResize = false;
    this.tiledBorderRight = this.transform.FindChild("borderRight").GetComponent<SimpleSprite>();
    this.tiledBorderRight.width = this.tiledBorderRight.pixelsPerUV.x;
    this.tiledBorderRight.pixelPerfect = false;
    this.tiledBorderRight.autoResize = false;
  }

  private void Start()
  {
    OOB.SetCameraToAllChildren(this.gameObject, this.spriteCamera);
  }

  public void SetCamera()
  {
    this.sprite.RenderCamera = this.spriteCamera;
    this.tiledOverlay.RenderCamera = this.spriteCamera;
    // Screen size is converted to UI units, e.g. 1920x1080 at a UIScaleFactor of 2 gives 960x540.
    int screenWidth = (int) ((double) UnityEngine.Screen.width / (double) UIManager.UIScaleFactor);
    int screenHeight = (int) ((double) UnityEngine.Screen.height / (double) UIManager.UIScaleFactor);
    // The sprite is pixel-perfect only long enough for CalcSize to take its size from the texture.
    // Its height is then set to the screen height and pixel-perfect is turned off again.
    this.sprite.pixelPerfect = true;
    this.sprite.CalcSize();
    this.sprite.height = screenHeight;
    this.sprite.pixelPerfect = false;
    this.sprite.CalcSize();
    this.tiledOverlay.width = screenWidth;
    this.tiledOverlay.height = screenHeight;
    // The overlay's size is set in every form the sprite keeps, then its UVs are rebuilt for the
    // new area.
    this.tiledOverlay.SetUnscaledDimensions(screenWidth, screenHeight);
    this.tiledOverlay.SetPixelDimensions(screenWidth, screenHeight);
    this.tiledOverlay.CalcSize();
    this.tiledOverlay.UpdateUVs();
    if (this.tiledBorderLeft)
    {
      this.tiledBorderLeft.height = screenHeight;
      this.tiledBorderLeft.SetUnscaledDimensions(this.tiledBorderLeft.width, screenHeight);
      this.tiledBorderLeft.SetPixelDimensions((int) this.tiledBorderLeft.width, screenHeight);
      this.tiledBorderLeft.CalcSize();
      this.tiledBorderLeft.UpdateUVs();
    }
    if (!this.tiledBorderRight)
      return;
    this.tiledBorderRight.height = screenHeight;
    this.tiledBorderRight.SetUnscaledDimensions(this.tiledBorderRight.width, screenHeight);
    this.tiledBorderRight.SetPixelDimensions((int) this.tiledBorderRight.width, screenHeight);
    this.tiledBorderRight.CalcSize();
    this.tiledBorderRight.UpdateUVs();
  }

  /// <summary>
  /// The passed camera is ignored; layout always uses the camera cached in Awake.
  /// </summary>
  public void SetCamera(Camera c)
  {
    this.SetCamera();
  }

  public Camera RenderCamera
  {
    get
    {
      // The getter always returns null, and assigning a camera only triggers SetCamera with the
      // cached camera.
      return null;
    }
    set
    {
      this.SetCamera(value);
    }
  }
}
