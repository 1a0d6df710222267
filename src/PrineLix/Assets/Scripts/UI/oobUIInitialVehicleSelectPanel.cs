/*
 * Turns horizontal drags on this panel into spin commands for the parent's oobUISelectFirstCar,
 * and moves the panel and two corner viewports in and out together. Awake caches every reference
 * the other methods use and registers the input delegate, so the object needs a
 * UIInteractivePanel, a BoxCollider, that parent component and both viewport children. The
 * dragging flag is set and cleared by pointer events, and it decides when an idle pointer halts
 * the spin.
 */
using UnityEngine;

public class garsavelUIInitialVehicleSelectPanel : MonoBehaviour
{
    // Members
    private BoxCollider      guiCollider;
    private UIInteractivePanel panel;
    private UIPanel             vehicleViewportBottomRight;
    private UIPanel             vehicleViewportTopLeft;
    private bool                dragging;
    private oobUISelectFirstCar vehicleSelectMenuParent;

    // Start is called once on creation of GameObject
    private void Awake()
    {
        dragging = false;                
        
        panel = GetComponent<UIInteractivePanel>();
        panel.AddInputDelegate( PanelDragInputDelegateInitial );
        guiCollider = GetComponent<BoxCollider>();
        
        vehicleSelectMenuParent =  transform.parent.GetComponent<oobUISelectFirstCar>();
        vehicleViewportBottomRight = transform.FindChild("vehicleViewportBottomRight").GetComponent<UIPanel>();
        vehicleViewportTopLeft = transform.FindChild("vehicleViewportTopLeft").GetComponent<UIPanel>();
    }
        
    // Update is called once per frame  
    private void Update()
    {
        panel.draggable          = true;
        panel.constrainDragArea  = true; // do not let the user drag the window off the screen
        // Both bounds are pinned to the current local position every frame, which leaves no room
        // to drag the window while drag events still reach the delegate below.
        panel.dragBoundaryMax    = transform.localPosition;
        panel.dragBoundaryMin    = transform.localPosition;     
    }
  
    private void PanelDragInputDelegateInitial( ref POINTER_INFO ptr )
    {
        
        if( ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG )
        {
            // Force Vector
            Vector3 position = ptr.inputDelta;
            
            // The x delta is inverted and scaled by 25: a delta of 4 gives a force of -100, so
            // left and right drags spin opposite ways.
            float force = -position.x * 25f; 
            
            vehicleSelectMenuParent.RotateVehicle(force);
            //This ensures the window doesn't do the drag stuff.
            dragging = true;
        }
        if( ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS )
        {
            vehicleSelectMenuParent.StopVehicleRotation();
        }
        if( ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE ||
            ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF ||
            ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
        {
            dragging =  false;
        }
        // A NO_CHANGE event that arrives while dragging is set stops the spin; once a release or
        // move-off clears the flag, such events leave rotation alone.
        if( ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE && dragging)
        {
            vehicleSelectMenuParent.StopVehicleRotation();
        }    
    }

    public void Dismiss()
    {
        panel.Dismiss ();
        vehicleViewportBottomRight.GetComponent<EZScreenPlacement>().ChangeParenting(EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_RIGHT, EZScreenPlacement.VERTICAL_ALIGN.SCREEN_BOTTOM);
        vehicleViewportBottomRight.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
        vehicleViewportTopLeft.GetComponent<EZScreenPlacement>().ChangeParenting(EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_LEFT, EZScreenPlacement.VERTICAL_ALIGN.SCREEN_TOP);
        vehicleViewportTopLeft.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
    }

    public void TransitionToMainLayout()
    {
        panel.BringIn ();
        vehicleViewportBottomRight.GetComponent<EZScreenPlacement>().ChangeParenting(EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_RIGHT, EZScreenPlacement.VERTICAL_ALIGN.SCREEN_BOTTOM);
        vehicleViewportBottomRight.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
        vehicleViewportTopLeft.GetComponent<EZScreenPlacement>().ChangeParenting(EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_LEFT, EZScreenPlacement.VERTICAL_ALIGN.SCREEN_TOP);
        vehicleViewportTopLeft.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);    
    }

    public void SetExtents( Vector3 lowerBoundPosition, Vector3 upperBoundPosition )
    {
        // The center is the midpoint of the two bounds minus this object's position. Example:
        // bounds (0,0,0) and (10,4,0) with the object at (2,0,0) give center (3,2,0) and size
        // (10,4,0).
        guiCollider.center = (lowerBoundPosition + upperBoundPosition) * 0.5f - transform.position;
        guiCollider.size = upperBoundPosition - lowerBoundPosition;     
    }
}
