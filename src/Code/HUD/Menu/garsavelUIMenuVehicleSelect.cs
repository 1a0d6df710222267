/*
 * Turns horizontal drags on this panel into rotation requests on the parent vehicle-select menu,
 * and drives show and hide transitions for this panel and its two viewport children. Awake caches
 * components from this object, its parent and named children, registers the pointer delegate and
 * hides the next and previous button panels. Each frame Update pins the drag bounds to the current
 * position, so drags are reported but the panel does not move. The parent menu calls the
 * Transition methods to switch layouts and Dismiss when it closes.
 */
using UnityEngine;

public class garsavelUIVehicleSelectPanel : MonoBehaviour {

	private BoxCollider guiCollider; 											
	private UIInteractivePanel panel;//The panel used to control the vehicle that easy interaction can do things to

    private UIPanel vehicleNextButtonPanel;
    private UIPanel vehiclePrevButtonPanel;
    private UIPanel vehicleViewportBottomRight;
    private UIPanel vehicleViewportTopLeft;
    private oobUIMenuVehicleSelect vehicleSelectMenuParent;

    /// <summary>
    /// Set true by a DRAG event and cleared by release or move-off; while it is true, a NO_CHANGE
    /// event stops the rotation, so a pointer held still after dragging halts the vehicle.
    /// </summary>
    private bool dragging = false;

    void Awake()
    {
		dragging = false;
        panel = GetComponent<UIInteractivePanel>();
        // The delegate is registered once and then receives every pointer event the panel handles,
        // so this object needs a UIInteractivePanel on it.
        panel.AddInputDelegate(PanelDragInputDelegate);
        guiCollider = GetComponent<BoxCollider>();
        // The parent must carry oobUIMenuVehicleSelect and have children named vehicleNextBKG and
        // vehiclePrevBKG; if one is missing, FindChild returns null and the GetComponent call on
        // it throws.
        vehicleSelectMenuParent = transform.parent.GetComponent<oobUIMenuVehicleSelect>();
        vehicleNextButtonPanel = transform.parent.FindChild("vehicleNextBKG").GetComponent<UIPanel>();
        vehiclePrevButtonPanel = transform.parent.FindChild("vehiclePrevBKG").GetComponent<UIPanel>();
        vehicleViewportBottomRight = transform.FindChild("vehicleViewportBottomRight").GetComponent<UIPanel>();
        vehicleViewportTopLeft = transform.FindChild("vehicleViewportTopLeft").GetComponent<UIPanel>();
		// The next and previous button panels start hidden; Dismiss hides them again if anything
		// has shown them in the meantime.
		vehicleNextButtonPanel.gameObject.SetActiveRecursively( false );
		vehiclePrevButtonPanel.gameObject.SetActiveRecursively( false );
    }

    void Update()
    {
        panel.draggable = true;
        panel.constrainDragArea = true;
        // Max and min are both the current local position, so the drag area is a single point: the
        // panel stays in place while drag events still carry an inputDelta.
        panel.dragBoundaryMax = transform.localPosition;
        panel.dragBoundaryMin = transform.localPosition;
    }

    private void PanelDragInputDelegate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
        {
            Vector3 delta = ptr.inputDelta;
            float half = (float) Screen.width;
            float ratio = delta.x / half;
            // The rotation is -delta.x / Screen.width * 25000; for example, a 10 pixel drag to the
            // right on a 1000 pixel wide screen gives a ratio of 0.01 and a rotation of -250.
            float rotation = -ratio * 25000.0f;
            vehicleSelectMenuParent.RotateVehicle(rotation);
            dragging = true;
        }
        else if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
        {
            // A press halts any rotation already in progress, so touching the vehicle stops it
            // from spinning.
            vehicleSelectMenuParent.StopVehicleRotation();
        }
        else if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE ||
            ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF ||
            ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
        {
            dragging = false;
        }
		else if( ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE && dragging )
		{
            // NO_CHANGE during a drag means the pointer is held without moving; dragging stays
            // true, so each such event repeats the stop until release.
            vehicleSelectMenuParent.StopVehicleRotation();
		}
    }

    // called by the Vehicle Selection Menu when dismissed - kind of like an OnDismissed()... (not a super important method to have)
    public void Dismiss()
    {
		// Each panel is deactivated only if it is active, so panels that are already hidden are
		// left alone.
		if( vehicleNextButtonPanel.gameObject.active )
		{
        	vehicleNextButtonPanel.gameObject.SetActiveRecursively( false );	
		}

		if( vehiclePrevButtonPanel.gameObject.active )
		{
        	vehiclePrevButtonPanel.gameObject.SetActiveRecursively( false );
		}
    }

    public void TransitionToMainLayout()
    {
        panel.BringIn();
        // Main and customization layouts do the same work: the panel comes in, both viewports come
        // in forward and the viewport camera is switched on.
        vehicleViewportBottomRight.StartTransition( UIPanelManager.SHOW_MODE.BringInForward );
        vehicleViewportTopLeft.StartTransition( UIPanelManager.SHOW_MODE.BringInForward );
        vehicleSelectMenuParent.ToggleViewPortCamera(true);
    }

    public void TransitionToCustomizationLayout()
    {
        panel.BringIn();
        vehicleViewportBottomRight.StartTransition( UIPanelManager.SHOW_MODE.BringInForward );
        vehicleViewportTopLeft.StartTransition( UIPanelManager.SHOW_MODE.BringInForward );
        vehicleSelectMenuParent.ToggleViewPortCamera(true);
    }

    public void TransitionToUpgradeLayout()
    {
        panel.Dismiss();
        vehicleViewportBottomRight.StartTransition( UIPanelManager.SHOW_MODE.DismissBack );
        vehicleViewportTopLeft.StartTransition( UIPanelManager.SHOW_MODE.DismissBack );
        vehicleSelectMenuParent.ToggleViewPortCamera(false);
    }

    public void TransitionToPurchaseLayout()
    {
        panel.BringIn();
        // Unlike the other layouts, the panel comes in while both viewports leave forward, and the
        // viewport camera is left as it is.
        vehicleViewportBottomRight.StartTransition( UIPanelManager.SHOW_MODE.DismissForward );
        vehicleViewportTopLeft.StartTransition( UIPanelManager.SHOW_MODE.DismissForward );
    }

    public void TransitionToDismissLayout()
    {
        panel.Dismiss();
        vehicleViewportBottomRight.StartTransition( UIPanelManager.SHOW_MODE.DismissBack );
        vehicleViewportTopLeft.StartTransition( UIPanelManager.SHOW_MODE.DismissBack );
        vehicleSelectMenuParent.ToggleViewPortCamera(false);
    }

    public void SetExtents( Vector3 lowerBoundPosition, Vector3 upperBoundPosition )
    {
        // The center is the midpoint of the two bounds minus the world position; for example,
        // lower (0,0,0), upper (4,2,0) and position (1,1,0) give a center of (1,0,0) and a size of
        // (4,2,0).
        guiCollider.center  = ((( lowerBoundPosition + upperBoundPosition  ) * 0.5f) - transform.position);
        guiCollider.size    = upperBoundPosition - lowerBoundPosition;
    }
}
