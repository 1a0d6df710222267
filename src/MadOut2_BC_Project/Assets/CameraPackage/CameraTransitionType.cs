// How CameraManager moves to a pushed camera.
public enum CameraTransitionType
{
	NONE,
	CUT,
	LERP
}
