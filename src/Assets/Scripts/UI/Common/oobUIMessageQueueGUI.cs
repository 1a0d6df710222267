using UnityEngine;


public class oobUIMessageQueueGUI : MonoBehaviour {
	UISpriteButton spriteButton;
	UIButton spriteButtonButton;
    public GameObject messageImageGO;
	
	RaceTextureArray msgImageArray;
	
	void Awake()
	{
		
        messageImageGO = transform.FindChild("messageImage").gameObject;
        spriteButton = messageImageGO.GetComponent<UISpriteButton>();		
				
		spriteButtonButton = spriteButton.GetComponent<UIButton>();
		
		
		//set sprite settings
		spriteButtonButton.width = 0;
		spriteButtonButton.height = 0;
		spriteButtonButton.pixelPerfect = true;
		spriteButtonButton.autoResize = true;
				
		//find the custom msg texture bank
		if(msgImageArray == null)
			msgImageArray = transform.FindChild("msgTextureArray").GetComponent<RaceTextureArray>();
		
		//start out pointing to a null image so no message image shows when a race starts
		SetTexture("null");
	}
	
    public void SetTexture(string textureName)
    {
		
		//we should never be using arrays anymore
        spriteButton.multipleFramesInImage = false;
		
		Texture2D newTexture = null;
		
		//special case of calling with "null" is to ignore texture
		if(textureName !="null")
		    newTexture = msgImageArray.GetTexture(textureName);
		
        spriteButton.SetTexture(newTexture);
		
		//now disable/enable if we get null texture
		if(messageImageGO.renderer)
	      	messageImageGO.renderer.enabled = (newTexture != null);
    }

    void Update()
    {
		
    }
}
