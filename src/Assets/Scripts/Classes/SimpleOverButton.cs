/*
 * Tints the UIButton on the same object by pointer events. Awake paints it normalColor, Start
 * subscribes myDelegate to the object's input, and the delegate then switches among the normal,
 * over and active colors. GreyOutButton turns it grey and makes the delegate ignore input until
 * RestoreButton puts back the saved color.
 */
using UnityEngine;

public class SimpleOverButton : MonoBehaviour
{
    public Color overColor;
    public Color activeColor;
    public Color normalColor;
    private bool disabled = false;
    private Color storedColor;
    private Color greyColor;


    private UIButton parentButton = null;

    void Awake()
    {
        parentButton = gameObject.GetComponent<UIButton>();
        parentButton.SetColor(normalColor);
        greyColor = new Color(0.5f, 0.5f, 0.5f, 1);
    }

    void Start()
    {
        IUIObject uiobject = (IUIObject)GetComponent(typeof(IUIObject));
        uiobject.AddInputDelegate(this.myDelegate);
    }

    //this MY function that is called when
    //ever the delegate is called
    void myDelegate(ref POINTER_INFO ptr)
    {
        // While greyed out, every pointer event is ignored so the grey tint stays.
        if (!disabled)
        {
            if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
            {
                parentButton.SetColor(normalColor);
            }

            // MOVE_OFF is not MOVE, TAP or RELEASE, so after the reset to normalColor above it
            // still reaches the final else, which repaints activeColor if the button is ACTIVE.
            if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
            {
                //we are active if the button control state is OVER not normal and also not ACTIVE
                if (parentButton.controlState == UIButton.CONTROL_STATE.OVER && parentButton.controlState != UIButton.CONTROL_STATE.ACTIVE)
                {
                    parentButton.SetColor(overColor);
                }
            }
            else if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
            {
                parentButton.SetColor(normalColor);
            }
            else
            {
                if (parentButton.controlState == UIButton.CONTROL_STATE.ACTIVE)
                {
                    parentButton.SetColor(activeColor);
                }
            }
        }
    }
    public void GreyOutButton()
    {
        if (!disabled)
        {
            disabled = true;
            // Saves the current color for RestoreButton; the !disabled guard keeps a second call
            // from saving grey over it.
            storedColor = parentButton.color;
            parentButton.Color = greyColor;
            parentButton.SetColor(greyColor);
        }
    }

    public void RestoreButton()
    {
        // Returns to whatever color the last GreyOutButton call saved.
        disabled = false;
        parentButton.SetColor(storedColor);
    }
}
