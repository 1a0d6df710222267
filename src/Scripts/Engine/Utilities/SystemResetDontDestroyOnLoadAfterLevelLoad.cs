using UnityEngine;

// Put on an object kept with DontDestroyOnLoad while its level loads:
// once it is in that level, the next level load removes it like any other object of the level.
public class SystemResetDontDestroyOnLoadAfterLevelLoad : MonoBehaviour
{
	private bool inItsLevel = false;

	void Start()
	{
		inItsLevel = true;
	}

	void OnLevelWasLoaded(int level)
	{
		if (inItsLevel)
		{
			Destroy(gameObject);
		}
		else
		{
			inItsLevel = true;
		}
	}
}
