/*
 * Stretches a three-part button to a requested pixel length along one axis. The middle part (this
 * button) scales, and its end caps keep their natural size. RecalculateElementSizes subtracts both
 * caps' pixel sizes from widthPixels or heightPixels, scales this transform to fill the remainder,
 * and counter-scales other immediate children so they keep their size. It then places each cap at
 * plus or minus half the middle length through its EZScreenPlacement. The animated Resize drives a
 * screen-position tween whose interpolator also resizes the button on every step.
 */
using UnityEngine;

[AddComponentMenu("milaVel/GUI/Button Scaling Helper")]
public class ButtonScalingHelper : UIButton 
{		
	/// <summary>
	/// Bleed is Ceil(this × UIManager.UIScaleFactor), so a scale factor of 1.5 gives 6 pixels of
	/// compensation on the stretch axis.
	/// </summary>
	private const float bleedCompensationRetinaCenter = 4f;
	private const float bleedCompensationRetinaEdge = 2f;
	
	/// <summary>
	/// Total target length including both caps; only widthPixels is read when horizontal, only
	/// heightPixels otherwise.
	/// </summary>
	public float widthPixels = 0;
	public float heightPixels = 0;
	
	/// <summary>
	/// Each cap must carry an EZScreenPlacement, because RecalculateElementSizes uses it without a
	/// null check.
	/// </summary>
	public UIButton topElement = null;
	public UIButton bottomElement = null;
	
	public bool horizontal = true;
	
	// Tweening.
	public float startInterpSize = 0;
	/// <summary>
	/// The tween interpolates from startInterpSize to endInterpSize; ResizeEnd then calls
	/// endInterpDelegate once.
	/// </summary>
	public float endInterpSize = 0;
	public EZAnimation.CompletionDelegate endInterpDelegate = null;
	
	/// <summary>
	/// Set in Start when the bottom cap has negative scale on the stretch axis, so its rebuilt
	/// scale is negated again.
	/// </summary>
	private bool bottomOrRightElementIsFlipped = false;	
	/// <summary>
	/// Stays false until the first recalculation finishes, so the child-scale warning appears only
	/// on that pass.
	/// </summary>
	private bool recalculatedScale = false;
	
	public bool unparentChildren = false;
	
	/// <summary>
	/// Set when a cap had not awoken yet, so its size may be wrong and Start must run the layout
	/// again.
	/// </summary>
	private bool needToRecalculate = false;
	private bool isRecalculating = false;

	//
	// MonoBehaviour
	//
	
	private void Start () 
	{
		// RecalculateElementSizes calls Start itself with isRecalculating set, so this check stops
		// the two from recursing.
		if(needToRecalculate && !isRecalculating)
		{
			RecalculateElementSizes();	
		}
		
		if (m_started)
		{
			return;
		}		
		
		// Setup anchor and bleed compensation.
		float bleedCompensationValue = Mathf.Ceil((float)bleedCompensationRetinaCenter *  UIManager.UIScaleFactor);
		
		if(this.topElement != null)
		{
			this.topElement.transform.localScale = Vector3.one;
			this.topElement.pixelPerfect = true;
			this.topElement.autoResize = true;
			
			if(this.horizontal)
			{
				// With the first cap's right edge as its anchor and the second cap's left edge as
				// its anchor, placing them at minus and plus half the middle length makes the
				// inner edges touch the middle.
				this.topElement.Anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_RIGHT;
				this.topElement.SetBleedCompensation(new Vector2(bleedCompensationValue, 0f));
			}
			else
			{
				this.topElement.Anchor = SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER;
				this.topElement.SetBleedCompensation(new Vector2(0f, bleedCompensationValue));	
			}
		}
		
		if(this.bottomElement != null)
		{
			this.bottomElement.pixelPerfect = true;
			this.bottomElement.autoResize = true;
			
			bottomOrRightElementIsFlipped = false;
			
			if(this.horizontal)
			{
				// A mirrored cap has its edges swapped, so the opposite anchor keeps its inner
				// edge against the middle.
				if(this.bottomElement.transform.localScale.x >= 0f)
				{
					this.bottomElement.Anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_LEFT;
				}
				else
				{
					this.bottomElement.Anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_RIGHT;
					bottomOrRightElementIsFlipped = true;
				}
				
				this.bottomElement.SetBleedCompensation(new Vector2(bleedCompensationValue, 0f));
			}
			else
			{		
				if(this.bottomElement.transform.localScale.y >= 0f)
				{
					this.bottomElement.Anchor = SpriteRoot.ANCHOR_METHOD.UPPER_CENTER;
				}
				else
				{
					this.bottomElement.Anchor = SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER;
					bottomOrRightElementIsFlipped = true;
				}
				
				this.bottomElement.SetBleedCompensation(new Vector2(0f, bleedCompensationValue));
			}
		}
		
		Anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_CENTER;
		pixelPerfect = true;
		autoResize = true;
		
		if(this.horizontal)
		{
			this.SetBleedCompensation(new Vector2(bleedCompensationValue, 0f));
		}
		else
		{
			this.SetBleedCompensation(new Vector2(0f, bleedCompensationValue));	
		}
		
		base.Start();
	}
	
	/// <summary>
	/// SetCamera ends by recalculating, so every enable relays out the button.
	/// </summary>
	private void OnEnable() 
	{
		// Force cameras to recalculate.
		SetCamera(oobUICamera.Instance.camera);
	}
	
	//
	// Methods
	//
	
	public override void SetCamera (Camera c) 
	{
		base.SetCamera(c);
			
		if(this.topElement != null)
		{
			this.topElement.SetCamera(c);	
		}
		
		if(this.bottomElement != null)
		{
			this.bottomElement.SetCamera(c);	
		}
			
		RecalculateElementSizes();
	}
	
	public override void SetColor (Color c) 
	{
		base.SetColor(c);
		
		if(this.topElement != null)
		{
			this.topElement.SetColor(c);	
		}
		
		if(this.bottomElement != null)
		{
			this.bottomElement.SetColor(c);	
		}
	}
	
	/// <summary>
	/// Start runs first so that anchors and bleed are in place before anything is measured.
	/// </summary>
	protected void RecalculateElementSizes()
	{
		isRecalculating = true;
		Start();
		
		// Setup scale factors.
		float uiTopElementScale = 1f;
		float uiBottomElementScale = 1f;
		
		// Only one factor changes: ScaleElement divides measured sizes by the UI scale, and any
		// other mode multiplies the middle length back by it.
		if(useUIScaleFactor == eUseScaleFactor.ScaleElement)
		{
			uiTopElementScale = 1f / UIManager.UIScaleFactor;
		}
		else
		{
			uiBottomElementScale = UIManager.UIScaleFactor;
		}
		
		// Compute desired size.
		float desiredTotalWidthPixels = 0;
		float desiredTotalHeightPixels = 0;	
		float topElementWidthPixels = 0;
		float topElementHeightPixels = 0;
		float bottomElementWidthPixels = 0;
		float bottomElementHeightPixels = 0;
		needToRecalculate = false;
		
		if(this.topElement != null)
		{
			if(!this.topElement.Awoken())
			{
				needToRecalculate = true;
			}
			
			this.topElement.Start();
			
			topElementWidthPixels = this.topElement.width * uiTopElementScale;			
			topElementHeightPixels = this.topElement.height * uiTopElementScale;
			
			desiredTotalWidthPixels += topElementWidthPixels;	
			desiredTotalHeightPixels += topElementHeightPixels;
		}
		
		if(bottomElement != null)
		{
			if(!this.bottomElement.Awoken())
			{
				needToRecalculate = true;
			}
			
			this.bottomElement.Start();
			
			bottomElementWidthPixels = this.bottomElement.width * uiTopElementScale;
			bottomElementHeightPixels = this.bottomElement.height * uiTopElementScale;
			
			desiredTotalWidthPixels += bottomElementWidthPixels;
			desiredTotalHeightPixels += bottomElementHeightPixels;
		}
		
		// Compute difference between size and desired size.
		float totalElementHeightPixels = this.horizontal ? topElementWidthPixels - bottomElementWidthPixels : topElementHeightPixels - bottomElementHeightPixels;
		
		Vector2 bkgFramePadding = Vector2.zero;
		
		Vector3 adjustedBkgScale = this.transform.localScale;	
		Vector3 childRelativeScale = this.transform.localScale;
		
		float desiredHeightPixels = 0;
		
		float desiredWidthPixels = 0;
	
		// Scale background.
		if(this.horizontal)
		{
			// Example: widthPixels 200, caps 40 each, factors 1, current width 60 gives a middle
			// of 120, scale.x 2 and a child scale of 0.5.
			desiredWidthPixels = this.widthPixels - (desiredTotalWidthPixels / uiBottomElementScale);
			
			float currentWidthPixels = this.width * uiTopElementScale;	
			
			adjustedBkgScale.x = (desiredWidthPixels * uiBottomElementScale) / currentWidthPixels;
			childRelativeScale.x = 1f / adjustedBkgScale.x;
			
			bkgFramePadding.x = -(desiredWidthPixels - totalElementHeightPixels) * 0.5f;
		}
		else
		{
			desiredHeightPixels = this.heightPixels - desiredTotalHeightPixels;
			
			float currentHeightPixels = this.height * uiTopElementScale;	
			
			// The vertical case clamps the middle to at least one pixel so the scale stays
			// positive.
			if(desiredHeightPixels < 1f)
			{
				desiredHeightPixels = 1f;
			}			
			
			adjustedBkgScale.y = (desiredHeightPixels * uiBottomElementScale) / currentHeightPixels;
			childRelativeScale.y = 1f / adjustedBkgScale.y;
			
			bkgFramePadding.y = -(desiredHeightPixels - totalElementHeightPixels) * 0.5f;
		}
		
		// A scale this close to zero or below it is not applied, and the previous localScale
		// stays.
		if(adjustedBkgScale.x > 0.0001f && adjustedBkgScale.y > 0.0001f)
		{
			this.transform.localScale = adjustedBkgScale;
		}
		
		// Scale our childs.
		foreach (Transform childTransform in transform)
		{
			if(this.topElement != null && childTransform == this.topElement.transform)
			{
				continue;	
			}
		 	
			if(this.bottomElement != null && childTransform == this.bottomElement.transform)
			{
				continue;				
			}
			
			// Only adjust scale on immediate children.
			if(childTransform.parent == this.transform)
			{
				// Counter-scaling assumes children start at scale 1, so an existing scale would be
				// overwritten.
				if(!this.recalculatedScale)
				{
					if(childTransform.localScale.x != 1f || childTransform.localScale.y != 1f)
					{
						Debug.LogWarning("All ButtonScalingHelper children must have initial scale of 1 to work properly, but '" + childTransform.name + "'s' localScale is " + childTransform.localScale);	
					}
				}
				
				childTransform.localScale = childRelativeScale;
			}
		}
		
		// Reset position.
		EZScreenPlacement child = null;
		Transform parent	= null;
		
		if(this.topElement != null)
		{		
			// Caps are offset from this button's screen position by half the middle length.
			child = this.topElement.GetComponent<EZScreenPlacement>();
		
			if(this.horizontal)
			{
				child.screenPos.x = -desiredWidthPixels * 0.5f;
			}
			else
			{
				child.screenPos.y = -desiredHeightPixels * 0.5f;
			}
			
			if(this.unparentChildren)
			{
				parent = this.gameObject.transform.parent;
				// A cap moves up only while it is still parented here, so repeated calls do not
				// move it again; once detached it needs no counter-scale.
				if(parent && this.topElement.gameObject.transform.parent == this.gameObject.transform)
				{
					this.topElement.gameObject.transform.parent = parent;
				}
				childRelativeScale = Vector3.one;
			}
			
			this.topElement.transform.localScale = childRelativeScale;
			
			child.PositionOnScreen();
		}
		
		if(this.bottomElement != null)
		{
			child = this.bottomElement.GetComponent<EZScreenPlacement>();
		
			if(this.horizontal)
			{
				child.screenPos.x = (desiredWidthPixels * 0.5f);
			}
			else
			{
				child.screenPos.y = (desiredHeightPixels * 0.5f);
			}
			
			if(this.unparentChildren)
			{
				parent = this.gameObject.transform.parent;
				if(parent && this.bottomElement.gameObject.transform.parent == this.gameObject.transform)
				{
					this.bottomElement.gameObject.transform.parent = parent;
				}
				childRelativeScale = Vector3.one;
			}
			
			// The flip is applied after unparenting, so a mirrored cap stays mirrored at scale one
			// as well.
			if(bottomOrRightElementIsFlipped)
			{
				if(this.horizontal)
				{
					childRelativeScale.x *= -1f;
				}
				else
				{
					childRelativeScale.y *= -1f;
				}
			}
			
			this.bottomElement.transform.localScale = childRelativeScale;
			
			child.PositionOnScreen();
		}
		
		this.recalculatedScale = true;
		isRecalculating = false;
	}
	
	/// <summary>
	/// Sets the size immediately; the animated overload calls this on every tween step.
	/// </summary>
	public void Resize(float newSizePixels)
	{
		if(this.horizontal)
		{
			widthPixels = newSizePixels;
		}
		else
		{
			heightPixels = newSizePixels;	
		}
		
		this.RecalculateElementSizes();
	}
	
	public void Resize(float newSizePixels, bool clampLeft, float resizeDelay, float resizeDuration, EZAnimation.CompletionDelegate RetractedCallback)
	{
		Vector3 endingPos = GetComponent<EZScreenPlacement>().screenPos;

		if (clampLeft)
		{
			if(this.horizontal)
			{
				// With clampLeft, the end position moves by 45% of the size change; growing from
				// 200 to 300 pixels shifts it 45 pixels.
				endingPos.x += (newSizePixels-widthPixels)*.45f;
			}
			else
			{
				endingPos.y += (newSizePixels-heightPixels)*.45f;
			}
		}

		startInterpSize = horizontal ? widthPixels : heightPixels;
		endInterpSize = newSizePixels;
		endInterpDelegate = RetractedCallback;

		// ResizeInterp is passed as the interpolator, so position and size advance together frame
		// by frame.
		AnimateScreenPosition.Do(gameObject, EZAnimation.ANIM_MODE.To, endingPos, ResizeInterp, resizeDuration, resizeDelay, ResizeStart, ResizeEnd);
	}

	/// <summary>
	/// The easing is always linear here. The second call turns elapsed time into a 0–1 progress
	/// that lerps between the stored sizes.
	/// </summary>
	private float ResizeInterp(float time, float start, float delta, float duration)
	{
		EZAnimation.Interpolator inter = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear);
		
		float posResult = inter(time, start, delta, duration);
		
		float sizeResult = inter(time, 0.0f, 1.0f, duration);
		Resize(Mathf.Lerp(startInterpSize, endInterpSize, sizeResult));
		return posResult;
	}

	private void ResizeStart(EZAnimation anim)
	{
	}

	/// <summary>
	/// Snapping to endInterpSize makes the button finish at the exact final size even if the last
	/// step fell short.
	/// </summary>
	private void ResizeEnd(EZAnimation anim)
	{
		Resize(endInterpSize);
		if (endInterpDelegate != null)
			endInterpDelegate(anim);
	}
}
