/*
 * Shows race items as a horizontal carousel built from a template that sits outside the list, with
 * the same snap-driven retract-then-expand state machine as a selection list. It adds selection
 * borders, paging arrows and a switch for touch scrolling. Awake finds the child scroll list and
 * the template, registers the snap delegate and caches the scroll wheel factor. When enabled, the
 * RenderCamera setter resizes the list height to the screen or to the configured height.
 * ItemSnappedDelegate ignores locked items, retracts the open item and sends
 * deselectMethodToInvoke. RetractDone and ExpandDone then chain callbacks until the expanded item
 * matches the latest selection, and methodToInvoke is sent. raceselectedCount caches the selected
 * index for next and previous steps and for scrolling back when the panel is enabled again.
 */
using UnityEngine;
using System.Collections.Generic;

public class oobUIHorizontalRaceList : UIPanel, IUseCamera
{
    public UIScrollList scrollList { get; private set; }

    private const int itemsVisableOnScreen = 3;
    private int scrollToItem;

    private GameObject listItemTemplate;
    /// <summary>
    /// selectedItem is the latest snapped item that was unlocked, openItem is the settled expanded
    /// item, and openingItem or closingItem is non-null only during an Expand or Retract animation.
    /// </summary>
    private oobUIRacelistItem selectedItem;
    private oobUIRacelistItem openItem = null;
    private oobUIRacelistItem openingItem = null;
    private oobUIRacelistItem closingItem = null;

    public GameObject gameObjectWithMethodToInvoke;
    public string methodToInvoke;
    public string deselectMethodToInvoke;
    public bool resizeVerticallyToScreenHeight;
    public bool useUserSetHeight;

    /// <summary>
    /// Both heights are handed to each new item as its popped-out and deselected widths.
    /// </summary>
    public float poppedOutButtonHeight = 360;
    public float deselectedButtonHeight = 334;
    /// <summary>
    /// Tilt passed to RotateImage for each item's image, with the sign alternating from item to
    /// item in AddRace.
    /// </summary>
    public float rotateRaceImage = 4f;

	/// <summary>
	/// Wheel factor read in Awake, so EnableTouchScroll can restore it after DisableTouchScroll
	/// sets it to 0.
	/// </summary>
	protected float cachedScrollWheelFactor;

    private Camera _RenderCamera;

    public bool                     itemIsExpanded = false;
    
    // Scroll List Buttons
    public UIButton                 leftArrow = null;
    public UIButton                 rightArrow = null;

    /// <summary>
    /// Cached index of the selected race, clamped to the list by the next and previous steps and
    /// scrolled back to in OnEnable.
    /// </summary>
    public int                      raceselectedCount;

    // Use this for initialization
    void Awake() 
    {
        // scrollList must be found before RenderCamera is assigned below, because the setter
        // resizes the list through it.
        GameObject list = base.transform.FindChild( "ScrollList" ).gameObject;
        scrollList = list.GetComponent<UIScrollList>();
        
        // the render camera gets set when displayed
        RenderCamera = GetComponent<EZScreenPlacement>().RenderCamera;
        
        // this line disables the main race list template item
        listItemTemplate = base.transform.parent.FindChild("RaceSelectItem").gameObject;
        // The template is a sibling under the parent, outside the list, and is deactivated so only
        // its clones show.
        listItemTemplate.SetActiveRecursively(false);

        scrollList.AddItemSnappedDelegate(new UIScrollList.ItemSnappedDelegate(ItemSnappedDelegate));
		// Cached only after the list is found, so re-enabling touch scroll restores the factor the
		// list started with.
		cachedScrollWheelFactor = scrollList.scrollWheelFactor;
		
        itemIsExpanded = false;
    }

    public void SetCamera()
    {
        RenderCamera = _RenderCamera;
    }
    
    // This implementation of SetCamera sets the RenderCamera, but will also set up the scroll list camera
    // sizes if the list should resize.
    public void SetCamera(Camera c)
    {
        RenderCamera = c;
    }

    public Camera RenderCamera
    {
        get
        {
            return _RenderCamera;
        }

        set
        {
            _RenderCamera = value;

            // If the user wants to full size the scroll view then do it here
            if (resizeVerticallyToScreenHeight && scrollList != null)
            {
                // useUserSetHeight keeps the list's configured height, otherwise the list takes
                // the full Screen.height in pixels; when resizeVerticallyToScreenHeight is false
                // the camera is only stored.
                if (useUserSetHeight)
                {
    				scrollList.SetViewableAreaPixelDimensions(value, (int)scrollList.viewableArea.x, (int)scrollList.viewableArea.y);
				}
                else
                {
                    scrollList.SetViewableAreaPixelDimensions(value, (int)scrollList.viewableArea.x, Screen.height);
                }
            }
        }
    }

    public oobUIRacelistItem AddRace(IUIRaceInfoData raceInfo, Texture2D image, string facebookUserId = null)
    {
        // The tilt alternates by position: the first item (Count 0) gets (0*2-1)*4 = -4 and the
        // second (Count 1) gets (1*2-1)*4 = +4 with the default rotateRaceImage of 4.
        float imageRotationAngle = ((scrollList.Count & 1) * 2 - 1) * rotateRaceImage;
        // A null raceInfo is treated as unlocked.
        GameObject newItem = MakeRaceListItemNew(raceInfo, image, facebookUserId,
                                                (raceInfo == null) ? true : raceInfo.GetUnlocked(), imageRotationAngle);
        scrollList.AddItem(newItem);
        return newItem.GetComponent<oobUIRacelistItem>();
    }

    public void ClearRaceList()
    {
        scrollList.ClearList(true);
    }

    // Create a UI race list item and fill it out with the proper data for the race.
    private GameObject MakeRaceListItemNew(IUIRaceInfoData data, Texture2D texture, string facebookUserId,
                                            bool unlocked, float imageRotationAngle)
    {
        GameObject raceListItem = (GameObject)Instantiate(listItemTemplate);

        // The clone's children are given the scroll list's camera so they render with the list.
        OOB.SetCameraToAllChildren(raceListItem, scrollList.renderCamera);

        oobUIRacelistItem rsi = raceListItem.GetComponent<oobUIRacelistItem>();
        rsi.locked = !unlocked;

        rsi.Data = data;
        rsi.SetTexture(texture);
        rsi.SetFacebookUserId(facebookUserId);

        rsi.deselectedButtonWidth = deselectedButtonHeight;
        rsi.poppedOutButtonWidth = poppedOutButtonHeight;
        rsi.RotateImage(imageRotationAngle);
        
        // HACK - The background is always there to absorb touch events outside of the picture.  Unfortunately,
        // the first transition does not seem to calculate the position correctly.  Manually
        // turning off the custom collider will make it use the collider on the sprite for determining
        // the event absorbance area.
        if (rsi.raceImageBackground)
        {
            rsi.raceImageBackground.OverrideCustomColliderFlag(false);
        }

        return raceListItem;
    }

    public void LeftHit()
    {
        // Paging only happens with more than three items; ScrollPosition runs 0..1 over Count - 3
        // steps, so with 7 items each tap moves 1/4 = 0.25, and the guard also keeps Count - 3
        // from being zero.
        if ( 3 < scrollList.Count )
        {
            float sp = scrollList.ScrollPosition;
            sp -= (1f / (scrollList.Count - 3));
        
            if (sp < 0)
            {
                sp = 0;
            }
        
            scrollList.ScrollPosition = sp;
        }
    }

    public void RightHit()
    {            
        if (3 < scrollList.Count)
        {
            float sp = scrollList.ScrollPosition;
            // Same step size as LeftHit, clamped to 1 at the far end.
            sp += (1f / (scrollList.Count - 3));
        
            if (sp > 1)
            {
                sp = 1;
            }

            scrollList.ScrollPosition = sp;
        }
    }


    private void ScrollListSliderMovedDelegate(IUIObject obj)
    {
    }

    public void RaceSelectedNew(oobUIRacelistItem newSelectedItem)
    {
        // center on the item and cache the list index

        scrollList.ScrollToItem(newSelectedItem.GetComponent<UIListItemContainer>(), 0.5f);
        // Repositions the item's detail panel after the scroll request.
        newSelectedItem.UpdateDetailParentPosition();
        raceselectedCount = scrollList.GetIndexOfCurrentItem(newSelectedItem.GetComponent<UIListItemContainer>());

    }

    private void ItemSnappedDelegate(IUIListObject snappedTo)
    {        
        oobUIRacelistItem raceSelectItem = ((MonoBehaviour)snappedTo).GetComponent<oobUIRacelistItem>();
        // A locked item can be scrolled onto, but it never becomes selected or expands, and the
        // open item stays open.
        if (raceSelectItem.locked)
        {
            return;
        }

        selectedItem = raceSelectItem;

        // selectedItem is already updated, so the running animation's callback reaches this new
        // item.
        if (null != openingItem || null != closingItem)
        {
            // should not be here!
            return;
        }

        // retract the one that is open
        if (null != openItem) // the old one
        {
            closingItem = openItem;
            // The border goes off as soon as closing starts, while the retract animation is still
            // running.
            closingItem.ToggleSelectedBorder(false);
            
            openItem = null;

            // send a message to the selection screen to clear the carousel 
            if (null != gameObjectWithMethodToInvoke)
            {
                gameObjectWithMethodToInvoke.SendMessage(deselectMethodToInvoke, closingItem);
            }

            closingItem.Retract(RetractDone);
        }
        else
        {
            // none was expanded, go straight to expanding the new selection 
            RetractDone();
        }
    }

    private void RetractDone()
    {         
        closingItem = null;

        if (null != selectedItem)
        {
            openingItem = selectedItem;
            // The border turns on when expanding starts, on selectedItem as it is now, so a burst
            // of snaps ends on the latest item.
            openingItem.ToggleSelectedBorder(true);
            openingItem.Expand(ExpandDone);
        }
    }

    private void ExpandDone()
    {
        if (null != openingItem)
        {     
            // cache the index of the opening item
            raceselectedCount =  scrollList.GetIndexOfCurrentItem(openingItem.GetComponent<UIListItemContainer>());

            // The selection changed during the expand, so this item is retracted and RetractDone
            // expands the new one; snapping A and then B during A's expand gives A expand, A
            // retract, B expand, and only B is sent to methodToInvoke.
            if (openingItem != selectedItem)
            {
                closingItem = openingItem;
                openingItem = null;
                closingItem.Retract(RetractDone);
            }
            else
            {
                openItem = openingItem;
                openingItem = null;

                if (null != gameObjectWithMethodToInvoke)
                {
                    gameObjectWithMethodToInvoke.SendMessage(methodToInvoke, openItem);
                }
            }
        }
    }
    
    private void NextRaceClicked()
    {
        raceselectedCount++;

        // Clamped to the last index: with 6 races at index 5 the step keeps it at 5.
        if( raceselectedCount >= scrollList.Count )
            raceselectedCount = scrollList.Count - 1;
            
        scrollList.ScrollToItem(raceselectedCount, 0.5f );
    }

    private void PrevRaceClicked()
    {        
        raceselectedCount--;

        // Clamped at the first race.
        if( raceselectedCount < 0 )
            raceselectedCount = 0;
            
        scrollList.ScrollToItem(raceselectedCount, 0.5f );
    }

    void OnEnable()
    {
        if (scrollList != null)
        {
            // Returns the list to the cached selection whenever the panel is enabled again.
            scrollList.ScrollToItem(raceselectedCount, 0.5f);
        }
    }

    void OnDisable()
    {
        itemIsExpanded = false;
        // The selected race's details panel is dismissed only when the item, its details parent, a
        // UIPanel on that parent and the UIManager instance all exist.
        if (selectedItem && selectedItem.detailsParent && selectedItem.detailsParent.GetComponent<UIPanel>() && UIManager.instance != null)
        {
            selectedItem.detailsParent.GetComponent<UIPanel>().Dismiss();
        }
    }
	
    public bool CheckIfItemIsSelected(oobUIRacelistItem oneToCheck)
    {
        // Reference comparison with selectedItem, which is set as soon as an unlocked item snaps,
        // before its expand finishes.
        if (oneToCheck == selectedItem)
        {
            return true;
        }

        return false;
    }
	
	public void EnableTouchScroll()
	{
		if (scrollList != null)
		{
			scrollList.touchScroll = true;
        	scrollList.scrollWheelFactor = cachedScrollWheelFactor;
		}
	}

	public void DisableTouchScroll()
	{
		if (scrollList != null)
		{
			scrollList.touchScroll = false;
			// A wheel factor of 0 stops wheel scrolling as well as touch dragging.
			scrollList.scrollWheelFactor = 0;
		}
	}
    
    /// <summary>
    /// Serializable, so name and image pairs can be edited in the Unity inspector.
    /// </summary>
    [System.Serializable]
    public class RaceSelectionImage
    {
        public string raceName;
        public Texture2D image;
    }
}
