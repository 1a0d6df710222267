/*
 * Shows upgrade items in a horizontal scroll list and runs a retract-then-expand sequence whenever
 * the list snaps to an item. Each item is a clone of an inactive template. ItemSnappedDelegate
 * records the snapped item and retracts any open one. RetractDone and ExpandDone then chain
 * through the items' Retract and Expand callbacks until the item that finished expanding matches
 * the latest selection. The three item fields act as a small state machine: openItem holds the
 * settled expanded item, and openingItem or closingItem is set only while an animation runs. The
 * listener on gameObjectWithMethodToInvoke is told by SendMessage when an item closes or opens,
 * and upgradeSelectedCount caches the list index that the next and previous steps move from.
 */
using UnityEngine;

public class oobUIHorizontalUpgradeList : UIPanel, IUseCamera
{
    public UIScrollList scrollList;

    private const int itemsVisableOnScreen = 1;
    private int scrollToItem;

    public GameObject listItemTemplate;

    public oobUIUpgradeListItem selectedItem { get; set; }

    /// <summary>
    /// openItem is the fully expanded item, while openingItem and closingItem are non-null only
    /// during an Expand or Retract animation, and either one being set makes ItemSnappedDelegate
    /// leave the running sequence alone.
    /// </summary>
    private oobUIUpgradeListItem openItem = null;
    private oobUIUpgradeListItem openingItem = null;
    private oobUIUpgradeListItem closingItem = null;

    public GameObject gameObjectWithMethodToInvoke;
    public string methodToInvoke;
    public string deselectMethodToInvoke;

    private Camera _RenderCamera;

    /// <summary>
    /// Index of the selected item in the scroll list, clamped to 0..Count - 1 by the next and
    /// previous handlers and refreshed when an expand finishes.
    /// </summary>
    public int                   upgradeSelectedCount;

    // Use this for initialization
    void Awake() 
    {

        // Snapping is the only way a new expand/retract sequence starts in this class.
        scrollList.AddItemSnappedDelegate(new UIScrollList.ItemSnappedDelegate(ItemSnappedDelegate));
        // the render camera gets set when displayed
         RenderCamera = GetComponent<EZScreenPlacement>().RenderCamera;
        
        
        // this line disables the main upgrade list template item
        listItemTemplate.SetActiveRecursively(false);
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

    /// <summary>
    /// Setting the camera reapplies the list's current viewable area in pixels for that camera, so
    /// the list is sized against the new camera.
    /// </summary>
    public Camera RenderCamera
    {
        get
        {
            return _RenderCamera;
        }

        set
        {
            _RenderCamera = value;

            if (scrollList != null)
            {
                scrollList.SetViewableAreaPixelDimensions(value, (int)scrollList.viewableArea.x, (int)scrollList.viewableArea.y);
            }
        }
    }

    public void ClearScrollList()
    {
        scrollList.ClearList(true);
        // Resetting to the first item means the next and previous steps start from the beginning
        // after the list is rebuilt.
        upgradeSelectedCount = 0;
        
        scrollList.ScrollToItem(upgradeSelectedCount, 0.5f);
    }

    public oobUIUpgradeListItem AddUpgrade(Upgrade upgrade, Texture2D image, bool unlocked, bool owned)
    {
        GameObject newItem = MakeUpgradeListItemNew(upgrade, image, unlocked, owned);
        scrollList.AddItem(newItem);
        return newItem.GetComponent<oobUIUpgradeListItem>();
    }

    private GameObject MakeUpgradeListItemNew( Upgrade upgrade, Texture2D image, bool unlocked, bool owned)
    {
        GameObject upgradeListItem = (GameObject)Instantiate(listItemTemplate);

        // The clone's children are given the scroll list's camera so they render with the list.
        OOB.SetCameraToAllChildren(upgradeListItem, scrollList.renderCamera);

        oobUIUpgradeListItem ui = upgradeListItem.GetComponent<oobUIUpgradeListItem>();
        ui.locked = !unlocked;

        ui.SetTexture(image);
        ui.vehicleUpgrade = upgrade;

        return upgradeListItem;
    }

    public void UpgradeSelectedNew(oobUIUpgradeListItem newSelectedItem)
    {
        scrollList.ScrollToItem(newSelectedItem.GetComponent<UIListItemContainer>(), 0.5f);
        // Caches the index after requesting the scroll, so next and previous continue from this
        // item.
        upgradeSelectedCount = scrollList.GetIndexOfCurrentItem(newSelectedItem.GetComponent<UIListItemContainer>());
    }

    private void ItemSnappedDelegate(IUIListObject snappedTo)
    {        
        oobUIUpgradeListItem upgradeItem = ((MonoBehaviour)snappedTo).GetComponent<oobUIUpgradeListItem>();

        // The newest snap is recorded even while an animation is in flight; ExpandDone and
        // RetractDone read it later.
        selectedItem = upgradeItem;

        // While an item is expanding or retracting, the running sequence is left to finish; since
        // selectedItem is already updated, its callback picks up this new item.
        if (null != openingItem || null != closingItem)
        {
            // should not be here!
            return;
        }

        // retract the one that is open
        if (null != openItem) // the old one
        {
            closingItem = openItem;
            openItem = null;

            // send a message to the selection screen to clear the carousel 
            if (null != gameObjectWithMethodToInvoke)
            {
                // The listener gets the closing item before its retract animation starts.
                gameObjectWithMethodToInvoke.SendMessage(deselectMethodToInvoke, closingItem);
            }

            // Retract calls RetractDone when finished, which then expands the current
            // selectedItem.
            closingItem.Retract(RetractDone);
        }
        else
        {
            // none was expanded, go straight to expanding the new selection 
            RetractDone();
        }
    }

    /// <summary>
    /// Expands whatever selectedItem is when the retract finishes, not the item that started it, so
    /// rapid snaps collapse to the last one.
    /// </summary>
    private void RetractDone()
    {
        closingItem = null;

        if (null != selectedItem)
        {
            openingItem = selectedItem;
            openingItem.Expand(ExpandDone);
        }
    }

    private void ExpandDone()
    {        
        if (null != openingItem)
        {
            upgradeSelectedCount = scrollList.GetIndexOfCurrentItem(openingItem.GetComponent<UIListItemContainer>());

            // If the selection moved during the expand, this item is retracted and RetractDone
            // expands the new one; snapping A and then B during A's expand gives A expand, A
            // retract, B expand, and only B reaches methodToInvoke.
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
    
    private void NextUpgradeClicked()
    {
        upgradeSelectedCount++;

        // Clamped to the last index: with 5 items at index 4 the step keeps it at 4.
        if( upgradeSelectedCount >= scrollList.Count )
            upgradeSelectedCount = scrollList.Count - 1;
            
        scrollList.ScrollToItem(upgradeSelectedCount, 0.5f );
    }

    private void PrevUpgradeClicked()    
    {        
        upgradeSelectedCount--;

        // Clamped at the first item, so stepping back from index 0 stays at 0.
        if( upgradeSelectedCount < 0 )
            upgradeSelectedCount = 0;
            
        scrollList.ScrollToItem(upgradeSelectedCount, 0.5f );
    }

    public void MarkItemAsPurchased()
    {
        // Does nothing when no item has snapped yet.
        if (null != selectedItem)
        {
            selectedItem.Purchased();
        }
    }
}
