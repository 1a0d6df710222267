/*
 * Drives one poster in a horizontal race list. Awake finds the parent list when none is set, and
 * routes the poster, details and return buttons to PosterClicked, DetailsClicked and
 * DetailsReturnClicked by method name. A click on an unselected poster asks the list to select it,
 * and a click on the selected one opens its details. Opening sets the list's itemIsExpanded flag,
 * stops touch scrolling, shrinks the poster to nothing and then brings the details panel in.
 * Return dismisses the panel, clears the flag, resumes scrolling and restores the poster's scale.
 * The fill-in methods set the image, lock, goal stars and player picture.
 */
using UnityEngine;

// One race poster of a horizontal race list (oobUIHorizontalRaceList): its picture, lock, goals, selection border and
// the details view it opens. The single-player list uses it as it is; the challenge and online lists subclass it.
public class oobUIRacelistItem : MonoBehaviour
{
	public delegate void AnimationDoneDelegate();

	public oobUIHorizontalRaceList parentRacelist;
	// the details view of the list, brought in when this poster shows its details
	public GameObject detailsParent;

	// the part of the item that pops out when selected
	public GameObject poster;
	public UIButton posterButton;
	public UISpriteButton raceImage;
	public UIButton raceImageBackground;
	public GameObject selectedBorder;
	public GameObject lockedIcon;
	public SpriteText lockedNumberText;
	public UIButton[] goalStars;
	public PlatformProfileImage playerImage;

	public UIButton detailsButton;
	public UIButton detailsReturnButton;
	public SpriteText raceNameText;
	public SpriteText raceDescriptionText;

	public float deselectedButtonWidth = 334;
	public float poppedOutButtonWidth = 360;
	public float expandTime = 0.2f;

	private bool m_locked = false;
	private IUIRaceInfoData m_data = null;

	public bool locked
	{
		get
		{
			return m_locked;
		}
		set
		{
			m_locked = value;
			if (lockedIcon != null)
			{
				lockedIcon.SetActive(value);
			}
		}
	}

	public IUIRaceInfoData Data
	{
		get
		{
			return m_data;
		}
		set
		{
			m_data = value;
		}
	}

	protected virtual void Awake()
	{
		if (parentRacelist == null)
		{
			parentRacelist = GetComponentInParent<oobUIHorizontalRaceList>();
			// Falls back to searching the parent's children, so a poster that sits beside the list
			// rather than under it still finds it.
			if (parentRacelist == null && transform.parent != null)
			{
				parentRacelist = transform.parent.GetComponentInChildren<oobUIHorizontalRaceList>();
			}
		}

		if (poster == null)
		{
			// Without a separate poster object, the whole item is what scales.
			poster = gameObject;
		}

		if (posterButton != null)
		{
			// The buttons call these handlers by name on this script, so renaming any of the three
			// breaks the wiring.
			posterButton.methodToInvoke = "PosterClicked";
			posterButton.scriptWithMethodToInvoke = this;
		}

		if (detailsButton != null)
		{
			detailsButton.methodToInvoke = "DetailsClicked";
			detailsButton.scriptWithMethodToInvoke = this;
		}

		if (detailsReturnButton != null)
		{
			detailsReturnButton.methodToInvoke = "DetailsReturnClicked";
			detailsReturnButton.scriptWithMethodToInvoke = this;
		}
	}

	protected virtual void OnEnable()
	{
		// Each time the item is enabled, it starts without the selection border.
		ToggleSelectedBorder(false);
	}

	public void SetTexture(Texture2D texture)
	{
		if (raceImage != null)
		{
			raceImage.multipleFramesInImage = false;
			raceImage.SetTexture(texture);
		}
	}

	public void SetFacebookUserId(string facebookUserId)
	{
		if (playerImage == null)
		{
			return;
		}

		// A null id hides the picture. Any other string loads that user's profile image with
		// temporary caching.
		if (facebookUserId == null)
		{
			playerImage.Hide();
		}
		else
		{
			playerImage.Load(facebookUserId, FacebookProfileImage.CachePolicy.CacheTemporary);
		}
	}

	public void RotateImage(float angle)
	{
		if (raceImage != null)
		{
			raceImage.transform.localRotation = Quaternion.Euler(0, 0, angle);
		}
	}

	public void ToggleSelectedBorder(bool selected)
	{
		if (selectedBorder != null)
		{
			selectedBorder.SetActive(selected);
		}
	}

	// the goals this locked race still needs, on its lock
	public void FillInLockedNumber(oobUISinglePlayerRaceInfo raceInfo)
	{
		locked = true;
		if (lockedNumberText != null)
		{
			// A goalCost of 0 or less shows the lock with no number. locked is set to true even
			// when there is no text to fill.
			lockedNumberText.Text = (raceInfo.race.goalCost > 0) ? raceInfo.race.goalCost.ToString() : string.Empty;
		}
	}

	// one star per goal of the race, done or still to do
	public void FillInRaceGoals(oobUISinglePlayerRaceInfo raceInfo)
	{
		if (goalStars == null)
		{
			return;
		}

		for (int i = 0; i < goalStars.Length; i++)
		{
			// Stars past the race's goal count, or for a null goal, are hidden; 3 stars with 2
			// goals hides the third. goalsCompleted needs an entry for each shown star.
			bool hasGoal = i < raceInfo.goals.Length && raceInfo.goals[i] != null;
			goalStars[i].Hide(!hasGoal);
			if (hasGoal)
			{
				// A completed goal shows its star in the DISABLED state, and an open one in
				// NORMAL.
				goalStars[i].SetControlState(raceInfo.goalsCompleted[i] ? UIButton.CONTROL_STATE.DISABLED : UIButton.CONTROL_STATE.NORMAL);
			}
		}
	}

	public void Expand(AnimationDoneDelegate done)
	{
		// The scale is the ratio of the two widths: 360 / 334 ≈ 1.078 with the defaults, so the
		// popped-out poster is about 8% larger.
		AnimatePoster(poppedOutButtonWidth / deselectedButtonWidth, done);
	}

	public void Retract(AnimationDoneDelegate done)
	{
		AnimatePoster(1f, done);
	}

	private void AnimatePoster(float scale, AnimationDoneDelegate done)
	{
		// Scales x and y over expandTime with quadratic ease-out, and calls done when the
		// animation completes; done may be null.
		AnimateScale.Do(poster, EZAnimation.ANIM_MODE.To, new Vector3(scale, scale, 1f),
		                EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.OutQuadratic), expandTime, 0f, null,
		                delegate(EZAnimation anim)
		                {
		                	if (done != null)
		                	{
		                		done();
		                	}
		                });
	}

	// the details view sits over this poster
	public void UpdateDetailParentPosition()
	{
		if (detailsParent == null)
		{
			return;
		}

		EZScreenPlacement placement = detailsParent.GetComponent<EZScreenPlacement>();
		if (placement != null)
		{
			// Anchors the details view to this item and places it at once, so it opens over
			// whichever poster was clicked.
			placement.relativeObject = transform;
			placement.PositionOnScreen();
		}
	}

	void PosterClicked()
	{
		// While any item's details are open, poster clicks are ignored.
		if (!parentRacelist.itemIsExpanded)
		{
			if (parentRacelist.CheckIfItemIsSelected(this))
			{
				DetailsClicked();
			}
			else
			{
				parentRacelist.RaceSelectedNew(this);
			}
		}
	}

	protected virtual void DetailsClicked()
	{
		if (parentRacelist.itemIsExpanded)
		{
			return;
		}

		// The flag is set before the shrink starts, so clicks during the animation are already
		// shut out.
		parentRacelist.itemIsExpanded = true;
		parentRacelist.DisableTouchScroll();
		UpdateDetailParentPosition();

		// Shrinks the poster to zero scale, and ButtonExpanded runs when that finishes.
		AnimateScale.Do(poster, EZAnimation.ANIM_MODE.To, Vector3.zero,
		                EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.OutQuadratic), expandTime, 0f, null,
		                new EZAnimation.CompletionDelegate(ButtonExpanded));
	}

	// the poster has made way: the details view comes in
	protected virtual void ButtonExpanded(EZAnimation anim)
	{
		if (detailsParent != null)
		{
			detailsParent.SetActive(true);
			UIPanel detailsPanel = detailsParent.GetComponent<UIPanel>();
			if (detailsPanel != null)
			{
				detailsPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
			}
		}
	}

	public virtual void DetailsReturnClicked()
	{
		if (detailsParent != null)
		{
			UIPanel detailsPanel = detailsParent.GetComponent<UIPanel>();
			if (detailsPanel != null)
			{
				detailsPanel.Dismiss();
			}
		}

		parentRacelist.itemIsExpanded = false;
		parentRacelist.EnableTouchScroll();
		ReturnPosterToNormalView();
	}

	// the poster back in the list: popped out when it is the selected one, with its lock when locked
	protected void ReturnPosterToNormalView()
	{
		// The list is asked again whether this item is selected: an unselected poster returns at
		// scale 1, and the selected one at the popped-out ratio.
		bool selected = parentRacelist != null && parentRacelist.CheckIfItemIsSelected(this);
		float scale = selected ? poppedOutButtonWidth / deselectedButtonWidth : 1f;
		if (poster != null)
		{
			poster.transform.localScale = new Vector3(scale, scale, 1f);
		}
		if (lockedIcon != null)
		{
			// Re-applies the lock icon from the locked flag, which the shrink and grow left
			// untouched.
			lockedIcon.SetActive(locked);
		}
	}

	public virtual bool RequiresFullGame()
	{
		// The base poster never requires the full game, and subclasses can override this because
		// it is virtual.
		return false;
	}
}
