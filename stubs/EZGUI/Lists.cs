// Stand-in for EZ GUI lists (UIScrollList, UIListItemContainer): keep the items in order, create them from prefabs, scroll by index and report snapped items on the next frame; nothing is drawn or clipped.
using System.Collections.Generic;
using UnityEngine;

public class UIListItemContainer : MonoBehaviour, IUIListObject
{
	protected int m_index;
	protected UIScrollList m_list;
	protected bool m_clipped;
	protected Rect3D m_clippingRect;
	protected bool m_controlIsEnabled = true;
	protected object m_data;
	protected bool m_started;
	protected EZInputDelegate inputDelegate;
	protected EZValueChangedDelegate changeDelegate;
	private List<UIListItemContainer> m_childList;
	private UIListItemContainer m_childListOwner;

	// Per-object list, also for a copy made by Instantiate.
	protected List<UIListItemContainer> m_children
	{
		get
		{
			if (m_childList == null || !ReferenceEquals(m_childListOwner, this))
			{
				m_childList = new List<UIListItemContainer>();
				m_childListOwner = this;
			}
			return m_childList;
		}
	}

	public int Index
	{
		get { return m_index; }
		set { m_index = value; }
	}

	public UIScrollList List
	{
		get { return m_list; }
		set { m_list = value; }
	}

	public bool Clipped
	{
		get { return m_clipped; }
		set { m_clipped = value; }
	}

	public Rect3D ClippingRect
	{
		get { return m_clippingRect; }
		set
		{
			m_clippingRect = value;
			m_clipped = true;
		}
	}

	public bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public object Data
	{
		get { return m_data; }
		set { m_data = value; }
	}

	protected virtual void Awake()
	{
	}

	public virtual void Start()
	{
		m_started = true;
	}

	public void Unclip()
	{
		m_clipped = false;
	}

	// The game's EZ GUI lets one container carry the controls of another (PlayerPanelProxy).
	public void AddChildren(UIListItemContainer other)
	{
		if (other != null && !m_children.Contains(other))
			m_children.Add(other);
	}

	public void RemoveChildren(UIListItemContainer other)
	{
		m_children.Remove(other);
	}

	public void OnInput(POINTER_INFO ptr)
	{
		if (!m_controlIsEnabled)
			return;
		if (inputDelegate != null)
			inputDelegate(ref ptr);
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && changeDelegate != null)
			changeDelegate(this);
	}

	public void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate += del;
	}

	public void SetValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate = del;
	}

	public void AddValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate += del;
	}
}

public class UIScrollList : MonoBehaviour
{
	public enum ORIENTATION
	{
		HORIZONTAL,
		VERTICAL
	}

	public delegate void ItemSnappedDelegate(IUIListObject item);

	public ORIENTATION orientation = ORIENTATION.HORIZONTAL;
	public float itemSpacing;
	public Vector2 viewableArea;
	public bool touchScroll = true;
	public float scrollWheelFactor = 100f;
	public Camera renderCamera;

	private List<IUIListObject> m_itemList;
	private UIScrollList m_itemListOwner;

	// Per-object list, also for a copy made by Instantiate (items are never shared with the original).
	protected List<IUIListObject> items
	{
		get
		{
			if (m_itemList == null || !ReferenceEquals(m_itemListOwner, this))
			{
				m_itemList = new List<IUIListObject>();
				m_itemListOwner = this;
			}
			return m_itemList;
		}
	}
	protected float m_scrollPos;
	protected Vector2 m_viewableAreaActual;
	protected bool m_started;
	protected ItemSnappedDelegate itemSnappedDel;

	public int Count
	{
		get { return items.Count; }
	}

	public float ScrollPosition
	{
		get { return m_scrollPos; }
		// Stores the clamped value only. No item moves, unlike EZ GUI, where the scroll position
		// repositions the items in view.
		set { m_scrollPos = Mathf.Clamp01(value); }
	}

	public Vector2 viewableAreaActual
	{
		get { return m_viewableAreaActual.x > 0 || m_viewableAreaActual.y > 0 ? m_viewableAreaActual : viewableArea; }
	}

	protected virtual void Awake()
	{
	}

	public virtual void Start()
	{
		m_started = true;
	}

	public void SetViewableAreaPixelDimensions(Camera cam, int width, int height)
	{
		renderCamera = cam;
		viewableArea = new Vector2(width, height);
		m_viewableAreaActual = viewableArea;
	}

	public void AddItemSnappedDelegate(ItemSnappedDelegate del)
	{
		itemSnappedDel += del;
	}

	public void RemoveItemSnappedDelegate(ItemSnappedDelegate del)
	{
		itemSnappedDel -= del;
	}

	public IUIListObject GetItem(int index)
	{
		if (index < 0 || index >= items.Count)
			return null;
		return items[index];
	}

	public int GetIndexOfCurrentItem(IUIListObject item)
	{
		return items.IndexOf(item);
	}

	private static IUIListObject ListObjectOf(GameObject go)
	{
		if (go == null)
			return null;
		foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
		{
			IUIListObject o = mb as IUIListObject;
			if (o != null)
				return o;
		}
		return go.AddComponent<UIListItemContainer>();
	}

	public IUIListObject CreateItem(GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		return AddItem(go);
	}

	public IUIListObject AddItem(GameObject itemGO)
	{
		return InsertItem(ListObjectOf(itemGO), items.Count);
	}

	public IUIListObject AddItem(IUIListObject item)
	{
		return InsertItem(item, items.Count);
	}

	public IUIListObject InsertItem(GameObject itemGO, int position)
	{
		return InsertItem(ListObjectOf(itemGO), position);
	}

	/// <summary>
	/// itemSpacing and orientation are not used. The item is parented to the list, but it is not
	/// placed along it as EZ GUI lays items out.
	/// </summary>
	public IUIListObject InsertItem(IUIListObject item, int position)
	{
		if (item == null)
			return null;
		items.Remove(item);
		position = Mathf.Clamp(position, 0, items.Count);
		items.Insert(position, item);
		item.List = this;
		item.transform.parent = transform;
		if (!item.gameObject.activeSelf)
			item.gameObject.SetActive(true);
		Renumber();
		return item;
	}

	public void RemoveItem(int index, bool destroy)
	{
		if (index < 0 || index >= items.Count)
			return;
		IUIListObject item = items[index];
		items.RemoveAt(index);
		Renumber();
		if ((item as Object) == null)
			return;
		item.List = null;
		if (destroy)
			Object.Destroy(item.gameObject);
		else
			item.transform.parent = null;
	}

	public void RemoveItem(IUIListObject item, bool destroy)
	{
		RemoveItem(items.IndexOf(item), destroy);
	}

	public void ClearList(bool destroy)
	{
		while (items.Count > 0)
			RemoveItem(items.Count - 1, destroy);
		m_scrollPos = 0f;
	}

	public void ScrollToItem(int index, float scrollTime)
	{
		ScrollToItem(GetItem(index), scrollTime);
	}

	public void ScrollToItem(int index, float scrollTime, EZAnimation.EASING_TYPE easing)
	{
		ScrollToItem(GetItem(index), scrollTime);
	}

	public void ScrollToItem(IUIListObject item, float scrollTime, EZAnimation.EASING_TYPE easing)
	{
		ScrollToItem(item, scrollTime);
	}

	/// <summary>
	/// Jumps at once, so scrollTime and any easing are ignored. In EZ GUI the list scrolls over
	/// scrollTime. The snapped handler still waits for the next frame. For example, index 2 of 5
	/// items gives 2 / 4 = 0.5.
	/// </summary>
	public void ScrollToItem(IUIListObject item, float scrollTime)
	{
		int index = items.IndexOf(item);
		if (index < 0)
			return;
		m_scrollPos = items.Count > 1 ? (float)index / (items.Count - 1) : 0f;
		EZAnimator.instance.Later(this, delegate
		{
			if (itemSnappedDel != null && items.Contains(item))
				itemSnappedDel(item);
		});
	}

	private void Renumber()
	{
		for (int i = 0; i < items.Count; i++)
			if (items[i] != null)
				items[i].Index = i;
	}
}
