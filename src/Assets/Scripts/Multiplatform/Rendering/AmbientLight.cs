/*
 * Empty component marked to also run in edit mode; it adds no behavior.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AmbientLight : MonoBehaviour {
	
}
