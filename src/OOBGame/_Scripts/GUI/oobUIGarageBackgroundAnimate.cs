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
    this.spriteCamera = ((SpriteRoot) this.sprite).RenderCamera;
    ((SpriteRoot) this.sprite).pixelPerfect = false;
    ((SpriteRoot) this.sprite).autoResize = false;
    this.tiledOverlay = ((Component) this.transform.FindChild("Woodgrain")).GetComponent<SimpleSprite>();
    ((SpriteRoot) this.tiledOverlay).pixelPerfect = false;
    ((SpriteRoot) this.tiledOverlay).autoResize = false;
    this.tiledBorderLeft = ((Component) this.transform.FindChild("borderLeft")).GetComponent<SimpleSprite>();
    ((SpriteRoot) this.tiledBorderLeft).width = (float) ((SpriteRoot) this.tiledBorderLeft).pixelsPerUV.x;
    ((SpriteRoot) this.tiledBorderLeft).pixelPerfect = false;
    ((SpriteRoot) this.tiledBorderLeft).autoResize = false;
    this.tiledBorderRight = ((Component) this.transform.FindChild("borderRight")).GetComponent<SimpleSprite>();
    ((SpriteRoot) this.tiledBorderRight).width = (float) ((SpriteRoot) this.tiledBorderRight).pixelsPerUV.x;
    ((SpriteRoot) this.tiledBorderRight).pixelPerfect = false;
    ((SpriteRoot) this.tiledBorderRight).autoResize = false;
  }

  private void Start()
  {
    OOB.SetCameraToAllChildren(this.gameObject, this.spriteCamera);
  }

  public void SetCamera()
  {
    ((SpriteRoot) this.sprite).RenderCamera = this.spriteCamera;
    ((SpriteRoot) this.tiledOverlay).RenderCamera = this.spriteCamera;
    int screenWidth = (int) ((double) UnityEngine.Screen.width / (double) UIManager.UIScaleFactor);
    int screenHeight = (int) ((double) UnityEngine.Screen.height / (double) UIManager.UIScaleFactor);
    ((SpriteRoot) this.sprite).pixelPerfect = true;
    ((SpriteRoot) this.sprite).CalcSize();
    ((SpriteRoot) this.sprite).height = (float) screenHeight;
    ((SpriteRoot) this.sprite).pixelPerfect = false;
    ((SpriteRoot) this.sprite).CalcSize();
    ((SpriteRoot) this.tiledOverlay).width = (float) screenWidth;
    ((SpriteRoot) this.tiledOverlay).height = (float) screenHeight;
    ((SpriteRoot) this.tiledOverlay).SetUnscaledDimensions((float) screenWidth, (float) screenHeight);
    this.tiledOverlay.SetPixelDimensions(screenWidth, screenHeight);
    ((SpriteRoot) this.tiledOverlay).CalcSize();
    ((SpriteRoot) this.tiledOverlay).UpdateUVs();
    if ((bool) (Object) this.tiledBorderLeft)
    {
      ((SpriteRoot) this.tiledBorderLeft).height = (float) screenHeight;
      ((SpriteRoot) this.tiledBorderLeft).SetUnscaledDimensions(((SpriteRoot) this.tiledBorderLeft).width, (float) screenHeight);
      this.tiledBorderLeft.SetPixelDimensions((int) ((SpriteRoot) this.tiledBorderLeft).width, screenHeight);
      ((SpriteRoot) this.tiledBorderLeft).CalcSize();
      ((SpriteRoot) this.tiledBorderLeft).UpdateUVs();
    }
    if (!(bool) (Object) this.tiledBorderRight)
      return;
    ((SpriteRoot) this.tiledBorderRight).height = (float) screenHeight;
    ((SpriteRoot) this.tiledBorderRight).SetUnscaledDimensions(((SpriteRoot) this.tiledBorderRight).width, (float) screenHeight);
    this.tiledBorderRight.SetPixelDimensions((int) ((SpriteRoot) this.tiledBorderRight).width, screenHeight);
    ((SpriteRoot) this.tiledBorderRight).CalcSize();
    ((SpriteRoot) this.tiledBorderRight).UpdateUVs();
  }

  public void SetCamera(Camera c)
  {
    this.SetCamera();
  }

  public Camera RenderCamera
  {
    get
    {
      return (Camera) null;
    }
    set
    {
      this.SetCamera(value);
    }
  }
}
