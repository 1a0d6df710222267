/*
 * Holds a vehicle's object, instance, load flags and stored position and rotation.
 */
using UnityEngine;

public class VehicleStruct
{
	public GameObject gameObject;
	public VehicleInstance vehicle;
	public bool isLoaded = false;
	public bool justLoaded = false;
	public Vector3 position;
	public Quaternion rotation;
}
