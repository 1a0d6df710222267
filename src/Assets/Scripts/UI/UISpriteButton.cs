/*
 * Builds a UIButton's four state animations from one assigned texture. Start gives each animation
 * a single frame that covers either the whole image or one quadrant of a 2x2 sheet.
 * ApplyTextureChangeToButton puts the texture on a new material for both the renderer and the
 * button. SetTexture and Start both go through ApplyTextureChangeToButton, which calls Start
 * again; m_started ends that loop after the first full setup.
 */
using UnityEngine;

// this script is intended to work with UIButton.
// It will set up all the animations in UI Button automatically
// and allow you to simply set the texture.

[AddComponentMenu("milaVel/GUI/Sprite Button Helper")]
public class UISpriteButton : MonoBehaviour
{
	private bool m_started;
	
    public Texture2D m_Texture;
    public bool multipleFramesInImage;

    public void SetTexture(Texture2D texture)
    {
        // Unity overloads equality, so this holds for a destroyed component that is still
        // referenced.
        if (this == null)
        {
            Debug.LogError("Can't SetTexture on null UISpriteButton");
            return;
        }
        // The same texture is skipped, so no new material is created.
        if (m_Texture != texture)
        {
            m_Texture = texture;
            ApplyTextureChangeToButton();
        }
    }

	void Start()
    {
		if (m_started) return;
		
		m_started=true; // makes sure we can re-start due to changing texture
		
        var button = GetComponent<UIButton>();

        var frames = new[]
        {
            new CSpriteFrame(),
            new CSpriteFrame(),
            new CSpriteFrame(),
            new CSpriteFrame()
        };

        frames[0].uvs = new Rect(0, 0f, 1f, 1f);
        frames[1].uvs = new Rect(0, 0f, 1f, 1f);
        frames[2].uvs = new Rect(0, 0f, 1f, 1f);
        frames[3].uvs = new Rect(0, 0f, 1f, 1f);

        if (multipleFramesInImage)
        {
            // Quadrants in UV space, where y 0.5 starts the upper half: frame 0 upper-left, 1
            // upper-right, 2 lower-left, 3 lower-right.
            frames[0].uvs = new Rect(0, 0.5f, 0.5f, 0.5f);
            frames[1].uvs = new Rect(0.5f, 0.5f, 0.5f, 0.5f);
            frames[2].uvs = new Rect(0, 0, 0.5f, 0.5f);
            frames[3].uvs = new Rect(0.5f, 0f, 0.5f, 0.5f);
        }
        else
        {
            frames[0].uvs = new Rect(0, 0, 1f, 1f);
            frames[1].uvs = new Rect(0, 0, 1f, 1f);
            frames[2].uvs = new Rect(0, 0, 1f, 1f);
            frames[3].uvs = new Rect(0, 0f, 1f, 1f);
        }

        for(int i=0; i<frames.Length; i++)
        {
            var animframes = new[]
                                             {
                                                frames[i].ToStruct()
            };
            // Animation i gets frame i, so the button needs at least four animations.
            button.animations[i].SetAnim(animframes);
        }

        ApplyTextureChangeToButton();
		
        // Shows frame 0 for an enabled control and frame 3 for a disabled one.
        if (button.controlIsEnabled)
        {
            button.SetUVs(frames[0].uvs);
        }
        else
        {
            button.SetUVs(frames[3].uvs);
        }
    }

    void ApplyTextureChangeToButton()
    {
        var button = GetComponent<UIButton>();

        // Each texture change creates a new material.
        var shader = Shader.Find("Sprite/Vertex Colored");

        var material = new Material(shader);
        material.SetTexture("_MainTex", m_Texture);
        
        //reset material in case Unity issue
        MeshRenderer mr = (MeshRenderer) gameObject.GetComponent(typeof(MeshRenderer));
        if(mr)
        {
            mr.material = material;
        }
        
        button.SetMaterial(material);
        button.CalcPixelToUV();
        button.CalcEdges();
		
		// Returns at once if setup already ran; otherwise it runs the first setup, which calls
		// back here once more and then stops.
		Start(); // force re-start to make sure this can work
    }
}
