using UnityEngine;
 
// logs when this object becomes visible or invisible to a camera
 
[ExecuteInEditMode]
public class VisibilityTester : MonoBehaviour {
	
	void OnBecameVisible() {
		Debug.Log("VISIBILITY -- " + gameObject.name + " became Visible");
    }
	
	void OnBecameInvisible() {
		Debug.Log("VISIBILITY -- " + gameObject.name + " became Invisible");
    }
}
