// Stand-in for EZ GUI's pointer/input types (POINTER_INFO, IUIObject, IUIListObject, the input and value-changed delegates).
using UnityEngine;

public struct POINTER_INFO
{
	public enum INPUT_EVENT
	{
		NO_CHANGE,
		PRESS,
		RELEASE,
		TAP,
		MOVE,
		MOVE_OFF,
		RELEASE_OFF,
		DRAG
	}

	public enum POINTER_TYPE
	{
		MOUSE,
		TOUCHPAD,
		RAY
	}

	public POINTER_TYPE type;
	public int id;
	public INPUT_EVENT evt;
	public IUIObject targetObj;
	public Camera camera;
	public Vector3 devicePos;
	public Vector3 origPos;
	public Vector3 inputDelta;
	public bool isTap;
	public bool active;
	public float activeTime;
}

public delegate void EZInputDelegate(ref POINTER_INFO ptr);
public delegate void EZValueChangedDelegate(IUIObject obj);

public interface IUIObject
{
	GameObject gameObject { get; }
	Transform transform { get; }
	string name { get; }
	bool controlIsEnabled { get; set; }
	object Data { get; set; }
	void OnInput(POINTER_INFO ptr);
	void AddInputDelegate(EZInputDelegate del);
	void SetValueChangedDelegate(EZValueChangedDelegate del);
	void AddValueChangedDelegate(EZValueChangedDelegate del);
}

public interface IUIListObject : IUIObject
{
	int Index { get; set; }
	UIScrollList List { get; set; }
	bool Clipped { get; set; }
	Rect3D ClippingRect { get; set; }
	void Unclip();
}

public struct Rect3D
{
	public Vector3 topLeft;
	public Vector3 bottomRight;

	public Rect3D(Vector3 tl, Vector3 br)
	{
		topLeft = tl;
		bottomRight = br;
	}
}
