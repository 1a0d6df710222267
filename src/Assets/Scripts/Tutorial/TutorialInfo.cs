using UnityEngine;

// One tutorial message (title and text string keys), set up in the tutorial race scene.
public class TutorialInfo : MonoBehaviour
{
	public string msgTitle;
	public string tutorialMsg;
}
