using UnityEngine;

public class GhostCar : MonoBehaviour {
	GameObject m_ghostCar=null;

	Vector3			m_lastPos;
	Quaternion		m_lastRot;

	void OnDestroy() {
		DestroyGhost();
	}

	// clone a game object to use as a ghost and optionally
	// adjust colors to match color of original
	public void CreateGhost( GameObject original, bool copyColors = true ) {
		DestroyGhost();

		if (original == null)
			return;

		m_ghostCar = Instantiate( original.gameObject, original.gameObject.transform.position, 
														 original.gameObject.transform.rotation ) as GameObject;
		if (m_ghostCar) {
			m_ghostCar.name = "Ghost Car";

			m_ghostCar.collider.enabled = false;
			m_ghostCar.rigidbody.useGravity = false;

			Component[] components = m_ghostCar.GetComponentsInChildren<Component>();
			foreach (Component comp in components) {

				// Things we want to keep
				if (comp is Transform
				||  comp is MeshRenderer
				||  comp is MeshFilter
				||  comp is LODGroup
				||  comp is CarLighting
				||  comp is RenderCallback)
					continue;
				
				// Things hanging off the ghost's camera
				else if ( comp is VehicleCameraBase ) {
					DestroyImmediate( comp.gameObject );
					continue; // don't delete the GameObject twice
				}

				// Otherwise delete it
				DestroyImmediate( comp );

			}

			// These need destroying immediately so that they don't interfere with CarLighting.FindNetworkRoot
			NetworkView[] networkViews = m_ghostCar.GetComponentsInChildren<NetworkView>();
			foreach (NetworkView networkView in networkViews) {
				print("Destroying ghost object's NetworkView: " + networkView.viewID + " on " + networkView.gameObject.name);
				DestroyImmediate( networkView );
			}

			// Destroy any remaining colliders
			Collider[] colliders = m_ghostCar.GetComponentsInChildren<Collider>();
			foreach (Collider coll in colliders) {
				DestroyImmediate( coll );
			}

			// Hook up car lighting if there is any
			CarLighting lighting = m_ghostCar.GetComponentInChildren<CarLighting>();
			if (lighting) {
				lighting.m_cloned = true;
				if (copyColors) {
					lighting.CopyCarColors( original.gameObject );
				}
			}
		}
	}

	public void SetInkShading(bool enabled, Vector4 color, float size, Vector4 offset) {
		CarLighting lights = m_ghostCar.GetComponentInChildren<CarLighting>();
		if (lights) {
			lights.SetInkOutline( enabled, color, size, offset );
		}
	}

	public void SetInkShadingInner(bool enabled, Vector4 color, float size, Vector4 offset) {
		CarLighting lights = m_ghostCar.GetComponentInChildren<CarLighting>();
		if (lights) {
			lights.SetInkOutlineInner( enabled, color, size, offset );
		}
	}

	public void DestroyGhost() {
		if (m_ghostCar != null) {
			Destroy( m_ghostCar );
			m_ghostCar=null;
		}
	}

	public void RotateCar( float amount ) {
		if (m_ghostCar != null) {
			m_ghostCar.transform.localEulerAngles = new Vector3(0,amount,0);
		}
	}

	public void ResetCarRotation() {
		RotateCar(0); // just call rotate with 0, to reset the rotation
	}

	public void SetPositionRotation( Vector3 pos, Quaternion rot ) {
		if (m_ghostCar != null) {
			m_ghostCar.transform.position = pos;
			m_ghostCar.transform.rotation = rot;
		}
	}

	public void HideGhost() {
		if (m_ghostCar != null) {
			m_ghostCar.SetActive(false);
		}
	}

	public void ShowGhost() {
		if (m_ghostCar != null) {
			m_ghostCar.SetActive(true);
		}
	}

}
