/*
 * Shows a new-series image inside the popup. The texture overload builds a GameObject with a
 * button, sprite button and screen placement and passes it to the button overload, which enables
 * it, moves it to the popup's layer, parents it to the popup with placement relative to it, and
 * sets its position and camera. A null icon or texture does nothing.
 */
using UnityEngine;

public class oobUINewSeriesPopup : oobUIPopup
{
	public EZScreenPlacement newSeriesFrameEZSP;
	
	UIButton newSeriesImage;
	
	public void SetNewSeriesImage(UIButton icon)
	{
		if(icon)
		{
			newSeriesImage = icon;
			newSeriesImage.gameObject.EnableGameObjectAndChildren(true);
			EZScreenPlacement espNew = newSeriesImage.GetComponent<EZScreenPlacement>();

			// Add sprite to right layer, parent to this, and set up EZScreenPlacement.
			newSeriesImage.gameObject.layer = this.gameObject.layer;
			Transform myTransform = this.transform;
			// Parent and alignment are set only on the first call, so later calls only reposition.
			if(newSeriesImage.transform.parent != myTransform)
			{
				newSeriesImage.transform.parent = myTransform;
				espNew.relativeObject = myTransform;
				espNew.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.OBJECT;
				espNew.relativeTo.vertical = EZScreenPlacement.VERTICAL_ALIGN.OBJECT;				
			}
			// Places the image at the frame's screen position offset 0.01 along z.
			espNew.screenPos = newSeriesFrameEZSP.screenPos + new Vector3(0f, 0f, 0.01f);
			newSeriesImage.gameObject.SetCameraToAllChildren(this.GetComponent<EZScreenPlacement>().RenderCamera);
		}
	}
	
	public void SetNewSeriesImage(Texture2D texture)
	{
		if(texture)
		{
	        GameObject go = new GameObject("contentImage", typeof(UIButton), typeof(UISpriteButton), typeof(EZScreenPlacement));
			go.layer = this.gameObject.layer;
			UIButton pmDialogUIButton = go.GetComponent<UIButton>();
			pmDialogUIButton.pixelPerfect = true;
			UISpriteButton pmDialogUISpriteButton = go.GetComponent<UISpriteButton>();
			
			pmDialogUISpriteButton.SetTexture(texture);
			
			SetNewSeriesImage(pmDialogUIButton);			
		}
	}
}
