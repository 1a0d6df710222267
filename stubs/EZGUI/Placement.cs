// Stand-in for EZ GUI's EZScreenPlacement: keeps the screen position and alignment; positions the transform in a plain pixel space (1 world unit = 1 pixel, origin at the bottom left of the screen).
using UnityEngine;

public class EZScreenPlacement : MonoBehaviour
{
	public enum HORIZONTAL_ALIGN
	{
		NONE,
		SCREEN_LEFT,
		SCREEN_RIGHT,
		SCREEN_CENTER,
		OBJECT
	}

	public enum VERTICAL_ALIGN
	{
		NONE,
		SCREEN_TOP,
		SCREEN_BOTTOM,
		SCREEN_CENTER,
		OBJECT
	}

	// A value type here, so that a copy made by Instantiate never shares it with the original.
	[System.Serializable]
	public struct RelativeTo
	{
		public HORIZONTAL_ALIGN horizontal;
		public VERTICAL_ALIGN vertical;

		public RelativeTo(HORIZONTAL_ALIGN h, VERTICAL_ALIGN v)
		{
			horizontal = h;
			vertical = v;
		}
	}

	public static int MAX_CLAMPED_SCREEN_WIDTH = 2048;

	public Camera renderCamera;
	public Vector3 screenPos = new Vector3(0, 0, 1);
	public RelativeTo relativeTo = new RelativeTo(HORIZONTAL_ALIGN.SCREEN_LEFT, VERTICAL_ALIGN.SCREEN_TOP);
	public Transform relativeObject;
	public bool allowTransformDrag;

	public Camera RenderCamera
	{
		get { return renderCamera; }
		set { SetCamera(value); }
	}

	public virtual void SetCamera(Camera c)
	{
		renderCamera = c;
	}

	/// <summary>
	/// The camera plays no part here. The origin comes from the screen size alone, where EZ GUI
	/// converts through renderCamera. For example, SCREEN_CENTER and SCREEN_TOP on 800x600 give
	/// (400, 600, 0).
	/// </summary>
	protected Vector3 Origin()
	{
		Vector3 o = Vector3.zero;
		bool hasObject = relativeObject != null;
		switch (relativeTo.horizontal)
		{
			case HORIZONTAL_ALIGN.SCREEN_RIGHT: o.x = Screen.width; break;
			case HORIZONTAL_ALIGN.SCREEN_CENTER: o.x = Screen.width * 0.5f; break;
			case HORIZONTAL_ALIGN.OBJECT: o.x = hasObject ? relativeObject.position.x : 0f; break;
		}
		switch (relativeTo.vertical)
		{
			case VERTICAL_ALIGN.SCREEN_TOP: o.y = Screen.height; break;
			case VERTICAL_ALIGN.SCREEN_CENTER: o.y = Screen.height * 0.5f; break;
			case VERTICAL_ALIGN.OBJECT: o.y = hasObject ? relativeObject.position.y : 0f; break;
		}
		if (hasObject && (relativeTo.horizontal == HORIZONTAL_ALIGN.OBJECT || relativeTo.vertical == VERTICAL_ALIGN.OBJECT))
			o.z = relativeObject.position.z;
		return o;
	}

	public Vector3 ScreenPosToWorldPos(Vector3 pos)
	{
		return Origin() + pos;
	}

	public Vector3 WorldToScreenPos(Vector3 worldPos)
	{
		screenPos = worldPos - Origin();
		return screenPos;
	}

	public void PositionOnScreen()
	{
		transform.position = ScreenPosToWorldPos(screenPos);
	}

	public void PositionOnScreen(Vector3 pos)
	{
		screenPos = pos;
		PositionOnScreen();
	}

	public void PositionOnScreen(float x, float y, float depth)
	{
		PositionOnScreen(new Vector3(x, y, depth));
	}

	public void PositionOnScreenRecursively()
	{
		foreach (EZScreenPlacement p in GetComponentsInChildren<EZScreenPlacement>())
			p.PositionOnScreen();
	}
}
