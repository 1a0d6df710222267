using UnityEngine;

public class UIDropDownList : oobUIPanel {
	Transform listItems;
	GameObject backgroundBottom;
	GameObject background;
	int numChildren;
	public float gap = 10;
	
	void Awake() {
		listItems = transform.FindChild("ListItems");
		numChildren = listItems.transform.GetChildCount();
		backgroundBottom = transform.FindChild("DropDownBottom").gameObject;
		background = transform.FindChild("DropDownBackground").gameObject;
		// need to set the zeds in the correct z order
		for(int i=0;i<numChildren;i++) {
			// set the z values , don't worry about overlapping z's, since we will disable the renderers when we animate back anyways
			listItems.GetChild(i).position = new Vector3(transform.position.x,transform.position.y,transform.position.z+(i+1));
		}
		// disable the objects, they are enabled when OnOver animation is called
		listItems.gameObject.SetActiveRecursively(false);
		backgroundBottom.SetActiveRecursively(false);
		background.SetActiveRecursively(false);
	}
	
	public override void OnInput(POINTER_INFO ptr) {
		// save old box collider, assmes *2* box colliders on this structure
		BoxCollider bc = gameObject.GetComponent<BoxCollider>();
		
		float locWidth = bc.size.x;
		float locHeight = bc.size.y;
		
		SpriteRoot testChild = listItems.GetChild(0).GetComponent<SpriteRoot>();
		float listHeight = testChild != null ? testChild.height : 0;
		float height = (listHeight+gap)*numChildren + locHeight;
		float width = 0;
		
		float right = bc.center.x+bc.transform.position.x;
		float left = right-bc.extents.x;
		right+=bc.extents.x;
		float top = bc.center.y+bc.transform.position.y;
		float bottom = top-bc.extents.y;
		top += bc.extents.y;
		
		BoxCollider[] children = gameObject.GetComponentsInChildren<BoxCollider>(true);
		foreach(BoxCollider c in children) {
			if(c==gameObject.collider) continue;
			float cx = c.center.x + c.transform.position.x;
			float leftChild = cx + c.extents.x;
			float rightChild = cx - c.extents.x;
			if(leftChild > right) right = leftChild;
			else if(rightChild<left) left = rightChild;
			
			float cy = c.center.y + c.transform.position.y;
			float topChild = cy + c.extents.y;
			float bottomChild = cy - c.extents.y;
			if(topChild > top) top = topChild;
			else if(bottomChild<bottom) bottom = bottomChild;
		}
		width = right-left;
		
		bc.size = new Vector3(width,height,bc.size.z);
		bc.center = new Vector3(width*0.5f,height*-0.5f,0.0f);
		base.OnInput (ptr);
		// reset, restore box collider
		bc.size = new Vector3(locWidth,locHeight,bc.size.z);
		bc.center = new Vector3(locWidth*0.5f,locHeight*-0.5f,0.0f);
	}
	
	protected override void OnOver (POINTER_INFO ptr)
	{
		// do this first , then this's children render will get enabled at the end
		base.OnOver (ptr);
		
		// save old box collider, assmes *2* box colliders on this structure
		BoxCollider bc = gameObject.GetComponent<BoxCollider>();
		
		float locHeight = bc.size.y;
		
		SpriteRoot testChild = listItems.GetChild(0).GetComponent<SpriteRoot>();
		float listHeight = testChild != null ? testChild.height : 0;
		float height = (listHeight+gap)*numChildren + locHeight;
		
		// the overall width should already be correct
		for(int i = 0; i < numChildren; i++) {
			GameObject child = listItems.GetChild(i).gameObject;
			child.SetActiveRecursively(true);
			AnimatePosition.Do(child,
							   EZAnimation.ANIM_MODE.To,
							   new Vector3(0,(i+1)*-(listHeight+gap),i+1),
							   EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.OutQuadratic),
							   0.25f,
							   0.0f, null, null);
		}
		
		// we need to make it missalignment a little, since it can get down to 0
		backgroundBottom.SetActiveRecursively(true);
		backgroundBottom.transform.localPosition = new Vector3(listItems.GetChild(0).transform.localPosition.x - 6 ,backgroundBottom.transform.localPosition.y, 40);
		AnimatePosition.Do(backgroundBottom,
						   EZAnimation.ANIM_MODE.To,
						   new Vector3(listItems.GetChild(0).transform.localPosition.x - 6, backgroundBottom.transform.localPosition.y + numChildren*-(listHeight+gap),40),
						   EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.OutQuadratic),
						   0.25f,
						   0.0f, null, null);
		
		// animate the background
		background.SetActiveRecursively(true);
		background.transform.localPosition = new Vector3(listItems.GetChild(0).transform.localPosition.x - 6 ,background.transform.localPosition.y, 40);
		float s = (height*0.5f) / background.GetComponent<SpriteRoot>().height - 0.5f;
		AnimateScale.Do(background,
						EZAnimation.ANIM_MODE.To,
						new Vector3(1,s,1),
						EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.OutQuadratic),
						0.25f,
						0.0f, null, null);
		
	}
	
	protected override void OnOut (POINTER_INFO ptr)
	{
		base.OnOut (ptr);
		// only animate drop down back on out also
		// latest idea is that just zero in on a dot will trigger on, so require element to be enabled
		if(gameObject.GetComponent<BoxCollider>()) AnimateBackInternal();
	}
	
	public void AnimateBack() {
		if(State != STATE.OVER) return;
		SetPanelState(STATE.NORMAL);
		AnimateBackInternal();
	}
	
	void AnimateBackInternal () {
		for(int i = 0; i < numChildren; i++) {
			AnimatePosition.Do(listItems.GetChild(i).gameObject,
							   EZAnimation.ANIM_MODE.To,
							   new Vector3(0,transform.localPosition.y,transform.localPosition.z+(i+1)),
							   EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.OutQuadratic),
							   0.25f,
							   0.0f, null, animationBackFinished);
		}
		backgroundBottom.GetComponent<UIButton>().Hide(false);
		AnimatePosition.Do(backgroundBottom,
						   EZAnimation.ANIM_MODE.To,
						   new Vector3(listItems.GetChild(0).transform.localPosition.x - 6, -28,50),
						   EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.OutQuadratic),
						   0.25f,
						   0.0f, null, animationBackFinished);
		
		AnimateScale.Do(background,
						EZAnimation.ANIM_MODE.To,
						new Vector3(1,0,1),
						EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.OutQuadratic),
						0.25f,
						0.0f, null, animationBackFinished);
	}
	
	void animationBackFinished(EZAnimation anim) {
		GameObject go = anim.GetSubject() as GameObject;
		if(go !=null){
			go.SetActiveRecursively(false);
		}
	}
}
