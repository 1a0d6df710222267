// Stand-in for EZ GUI / SpriteManager 2 sprites (SpriteRoot, SimpleSprite, AutoSpriteBase, PackedSprite, UV frames, SpriteText, SpriteFont): keeps sizes, colours, text and hidden state; draws nothing.
using System.Collections.Generic;
using UnityEngine;

public struct SPRITE_FRAME
{
	public Rect uvs;
	public Vector2 scaleFactor;
	public Vector2 topLeftOffset;
	public Vector2 bottomRightOffset;
}

public class CSpriteFrame
{
	public Rect uvs = new Rect(0, 0, 1, 1);
	public Vector2 scaleFactor = new Vector2(0.5f, 0.5f);
	public Vector2 topLeftOffset = new Vector2(-1, 1);
	public Vector2 bottomRightOffset = new Vector2(1, -1);

	public SPRITE_FRAME ToStruct()
	{
		SPRITE_FRAME f = new SPRITE_FRAME();
		f.uvs = uvs;
		f.scaleFactor = scaleFactor;
		f.topLeftOffset = topLeftOffset;
		f.bottomRightOffset = bottomRightOffset;
		return f;
	}
}

public class UVAnimation
{
	public string name = "";
	public int loopCycles;
	public float framerate = 15f;
	protected SPRITE_FRAME[] frames = new SPRITE_FRAME[0];

	public void SetAnim(SPRITE_FRAME[] anim)
	{
		frames = anim ?? new SPRITE_FRAME[0];
	}

	public int GetFrameCount()
	{
		return frames.Length;
	}

	public SPRITE_FRAME GetFrame(int index)
	{
		return frames[index];
	}
}

public class SpriteRoot : MonoBehaviour
{
	public enum ANCHOR_METHOD
	{
		UPPER_LEFT,
		UPPER_CENTER,
		UPPER_RIGHT,
		MIDDLE_LEFT,
		MIDDLE_CENTER,
		MIDDLE_RIGHT,
		BOTTOM_LEFT,
		BOTTOM_CENTER,
		BOTTOM_RIGHT,
		TEXTURE_OFFSET
	}

	public enum eUseScaleFactor
	{
		ScaleElement,
		ScalePosition
	}

	public ANCHOR_METHOD anchor = ANCHOR_METHOD.MIDDLE_CENTER;
	public float width;
	public float height;
	public Vector2 pixelsPerUV = Vector2.one;
	public bool pixelPerfect;
	public bool autoResize;
	public Color color = Color.white;
	public Camera renderCamera;
	public eUseScaleFactor useUIScaleFactor = eUseScaleFactor.ScaleElement;
	public Vector2 bleedCompensation;
	public Vector2 lowerLeftPixel;
	public Vector2 pixelDimensions;
	public Rect uvRect = new Rect(0, 0, 1, 1);
	public Material spriteMaterial;
	public Texture2D spriteTexture;

	protected bool m_started;
	protected bool m_awake;
	protected bool m_hidden;
	protected int m_stateIndex;

	public ANCHOR_METHOD Anchor
	{
		get { return anchor; }
		set { anchor = value; }
	}

	public Color Color
	{
		get { return color; }
		set { SetColor(value); }
	}

	public Camera RenderCamera
	{
		get { return renderCamera; }
		set { SetCamera(value); }
	}

	/// <summary>
	/// Centred on the transform for every anchor. In SpriteManager 2, the corners shift with the
	/// anchor, for example UPPER_LEFT puts TopLeft at the origin. Here, width 100 and height 40
	/// always give (-50, 20, 0).
	/// </summary>
	public Vector3 TopLeft
	{
		get { return new Vector3(-width * 0.5f, height * 0.5f, 0f); }
	}

	public Vector3 BottomRight
	{
		get { return new Vector3(width * 0.5f, -height * 0.5f, 0f); }
	}

	protected virtual void Awake()
	{
		m_awake = true;
	}

	public virtual void Start()
	{
		m_awake = true;
		m_started = true;
	}

	public bool Awoken()
	{
		return m_awake;
	}

	public virtual void SetCamera(Camera c)
	{
		renderCamera = c;
	}

	public virtual void SetColor(Color c)
	{
		color = c;
	}

	public virtual void Hide(bool tf)
	{
		m_hidden = tf;
	}

	public bool IsHidden()
	{
		return m_hidden;
	}

	public virtual void SetSize(float w, float h)
	{
		width = w;
		height = h;
	}

	public void SetUnscaledDimensions(float w, float h)
	{
		SetSize(w, h);
	}

	public void SetPixelDimensions(int w, int h)
	{
		pixelDimensions = new Vector2(w, h);
		if (pixelPerfect || autoResize)
			CalcSize();
	}

	public void SetLowerLeftPixel(int x, int y)
	{
		lowerLeftPixel = new Vector2(x, y);
	}

	public void Setup(float w, float h, Vector2 lowerleftPixel, Vector2 pixeldimensions)
	{
		width = w;
		height = h;
		lowerLeftPixel = lowerleftPixel;
		pixelDimensions = pixeldimensions;
	}

	public void CalcSize()
	{
		if (pixelDimensions.x > 0 && pixelDimensions.y > 0)
		{
			width = pixelDimensions.x;
			height = pixelDimensions.y;
		}
	}

	public void UpdateUVs()
	{
	}

	public virtual void SetUVs(Rect uv)
	{
		uvRect = uv;
	}

	public void SetMaterial(Material m)
	{
		spriteMaterial = m;
	}

	public void SetTexture(Texture2D tex)
	{
		spriteTexture = tex;
	}

	public void CalcPixelToUV()
	{
	}

	public void CalcEdges()
	{
	}

	public void SetBleedCompensation(Vector2 xy)
	{
		bleedCompensation = xy;
	}

	public virtual int GetStateIndex(string stateName)
	{
		return -1;
	}

	public virtual void SetState(int index)
	{
		m_stateIndex = index;
	}
}

public class SimpleSprite : SpriteRoot
{
}

public class AutoSpriteBase : SpriteRoot
{
	public UVAnimation[] animations = new UVAnimation[] { new UVAnimation(), new UVAnimation(), new UVAnimation(), new UVAnimation() };
}

public class PackedSprite : AutoSpriteBase
{
}

public class SpriteText : MonoBehaviour
{
	public enum Anchor_Pos
	{
		Upper_Left,
		Upper_Center,
		Upper_Right,
		Middle_Left,
		Middle_Center,
		Middle_Right,
		Lower_Left,
		Lower_Center,
		Lower_Right
	}

	public string text = "";
	public Color color = Color.white;
	public float characterSize = 1f;
	public float characterSpacing = 1f;
	public float maxWidth;
	public bool multiline = true;
	public bool removeUnsupportedCharacters = true;
	public Anchor_Pos anchor = Anchor_Pos.Upper_Left;
	public Camera renderCamera;

	protected bool m_started;
	protected bool m_hidden;

	public virtual string Text
	{
		get { return text; }
		set { text = value ?? ""; }
	}

	public string TextRaw
	{
		get { return text; }
		set { text = value ?? ""; }
	}

	public Color Color
	{
		get { return color; }
		set { SetColor(value); }
	}

	public Camera RenderCamera
	{
		get { return renderCamera; }
		set { SetCamera(value); }
	}

	/// <summary>
	/// A fixed-width estimate, where the real SpriteText measures glyphs from its font. Each
	/// character counts characterSize * 0.5 * characterSpacing. For example, "abc\nde" with size 10
	/// and spacing 1 gives 3 * 5 = 15.
	/// </summary>
	public float TotalWidth
	{
		get
		{
			int longest = 0;
			foreach (string line in text.Split('\n'))
				if (line.Length > longest)
					longest = line.Length;
			return longest * characterSize * 0.5f * characterSpacing;
		}
	}

	public float BaseHeight
	{
		get { return characterSize; }
	}

	protected virtual void Awake()
	{
	}

	public virtual void Start()
	{
		m_started = true;
	}

	public virtual void SetColor(Color c)
	{
		color = c;
	}

	public virtual void SetCamera(Camera c)
	{
		renderCamera = c;
	}

	public virtual void Hide(bool tf)
	{
		m_hidden = tf;
	}

	public bool IsHidden()
	{
		return m_hidden;
	}

	/// <summary>
	/// Estimates wrapping by character count, not by laying out words with the font. For example,
	/// with maxWidth 20 and a character width of 5, a 9-character line is 45 wide, which counts as
	/// ceil(2.25) = 3 lines.
	/// </summary>
	public int GetDisplayLineCount()
	{
		if (string.IsNullOrEmpty(text))
			return 0;
		int count = 0;
		float charWidth = characterSize * 0.5f * characterSpacing;
		foreach (string line in text.Split('\n'))
		{
			if (maxWidth > 0 && charWidth > 0 && line.Length * charWidth > maxWidth)
				count += Mathf.CeilToInt(line.Length * charWidth / maxWidth);
			else
				count++;
		}
		return count;
	}
}

public class SpriteFont
{
	private static readonly HashSet<char> s_unsupportedChars = new HashSet<char>();

	public static void NoteUnsupportedChar(char c)
	{
		s_unsupportedChars.Add(c);
	}

	public static void PrintAllUnsupportedChars()
	{
		Debug.Log("SpriteFont unsupported characters: " + new string(new List<char>(s_unsupportedChars).ToArray()));
	}
}
