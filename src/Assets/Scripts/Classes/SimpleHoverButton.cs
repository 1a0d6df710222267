using UnityEngine;

public class SimpleHoverButton : MonoBehaviour
{
    public int bonusData = -1;
    private bool disabled = false;

    public string description = null;
    private UIButton parentButton = null;

    void Awake()
    {
        parentButton = gameObject.GetComponent<UIButton>();
    }

    void Start()
    {
        IUIObject uiobject = (IUIObject)GetComponent(typeof(IUIObject));
        uiobject.AddInputDelegate(this.myDelegate);

        //we are forward declaring this we like the state
        //and when the button's state changes to on or off
        //we dont want to change the button
        parentButton.enabled = false;
    }

    public void SetDelegate(EZInputDelegate myCBDelegate)
    {
        IUIObject uiobject = (IUIObject)GetComponent(typeof(IUIObject));
        uiobject.AddInputDelegate(myCBDelegate);
    }

    //this MY function that is called when
    //ever the input delegate is called
    private void myDelegate(ref POINTER_INFO ptr)
    {
    }

    public void RestoreButton()
    {
    }
}
