/*
 * Rebuilds one prop under this object: Reset destroys every child, then spawns the prefab, if set,
 * at this transform's position and rotation.
 */
using UnityEngine;

public class RacePrefabProp : MonoBehaviour {
	
	public GameObject prefab = null;
	public void Reset() {
		DeleteChildren();
		
		if (prefab != null)
		{
			GameObject g = (GameObject)Instantiate(prefab, transform.position, transform.rotation);
			// Parenting the copy makes it a child, so the next Reset destroys it before spawning
			// again.
			g.transform.parent = transform;
		}
	}
	
	void DeleteChildren() {
		int i;

		for (i = transform.childCount - 1; i >= 0; --i) {
			Destroy(transform.GetChild(i).gameObject);
		}
	}
}
