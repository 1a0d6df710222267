/*
 * Declares a MonoBehaviour component with no members of its own.
 */
using Prime31;
using UnityEngine;

public class AppStoreEventListener : MonoBehaviour {	
}
