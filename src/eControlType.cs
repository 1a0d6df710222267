// The player's control type; PlayerData.controlTypeIndex holds its number.
public enum eControlType
{
	TILT_AUTO,
	TILT_MANUAL,
	TOUCH,
	KEYBOARD,
	CONTROLLER
}
