using UnityEngine;

// A debug box drawn on screen by PostFXCameraScript
public struct DebugBox
{
    public Rect screenRect;
    public Color boxColor;
}
