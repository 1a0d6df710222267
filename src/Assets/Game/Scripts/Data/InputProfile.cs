// The player's input set-up; an InputType number is a PlayerData.controlTypeIndex value.
public class InputProfile
{
	public enum InputType
	{
		STEAM_CONTROLLER = 4 // keyboard or controller on Steam: PlayerProfileData.Start sets the same 4
	}
}
