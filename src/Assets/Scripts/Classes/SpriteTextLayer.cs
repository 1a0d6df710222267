using UnityEngine;




/// <summary>
/// This class allows for the efficient change of text together
/// with other sprites.
/// </summary>
/// 
/// to use this class you must also extend SpriteText
/// and make sure that you have a state name for every possible
/// text you are going to use on the control.
/// 
[AddComponentMenu("milaVel/GUI/SpriteTextLayer")]
[RequireComponent(typeof(SpriteText))]
public class SpriteTextLayer : SimpleSprite
{
    public override int GetStateIndex(string stateName)
    {
        if (stateName.CompareTo(gameObject.name) == 0)
        {
            return 0;
        }
        return -1;
    }

	public override void SetState(int index)
    {
        SpriteText myText = GetComponent<SpriteText>();
        myText.Text = myText.text;
        Hide(false);
    }
}
