/*
 * Makes sibling drop-down lists close one another: Awake hooks each direct child list (or button,
 * when it has no list), and when the pointer moves over one of them, every other direct child list
 * animates back.
 */
using UnityEngine;

public class UIDropDownButtonBar : MonoBehaviour
{
	void Awake() {
		foreach(Transform child in transform) {
			UIDropDownList list = child.GetComponent<UIDropDownList>();
			if(list != null){
				list.AddInputDelegate(ChildOnOverInputDelegate);
			}
			else {
				UIButton button = child.GetComponent<UIButton>();
				if(button != null){
					button.AddInputDelegate(ChildOnOverInputDelegate);
				}
			}
		}
	}
	
	void ChildOnOverInputDelegate(ref POINTER_INFO ptr) {
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE) {
			// Only pointers whose target sits directly under this bar do anything; deeper objects
			// are ignored.
			if(ptr.targetObj.transform.parent == this.transform) {
				foreach(Transform child in transform) {
					UIDropDownList list = child.GetComponent<UIDropDownList>();
					if(list != null && list != ptr.targetObj && list != ptr.targetObj.transform.parent){
						list.AnimateBack();
					}
				}
			}
		}
	}	
}
