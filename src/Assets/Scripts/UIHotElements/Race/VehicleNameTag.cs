using UnityEngine;

// The name floating over an opponent's car; its colour matches the opponent's marker on the race progress bar.
public class VehicleNameTag : MonoBehaviour
{
	public SpriteText nameText;

	public void SetNameTagColor(Color color)
	{
		if (nameText)
		{
			nameText.SetColor(color);
		}
		else if (renderer)
		{
			// Unity's renderer.material gives this object its own material copy, so other tags
			// keep their colour.
			renderer.material.color = color;
		}
	}
}
