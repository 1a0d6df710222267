using UnityEngine;

// The player's control scheme (keyboard or mobile): fills the racer's VehicleInput every frame.
public interface RacerPlayerInput
{
	void Reset();

	void ConfigControls(Racer ourRacer);

	void Update(VehicleInput inputs);
}
