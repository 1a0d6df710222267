/*
 * Sends Logger a message naming the GameObject whenever Awake or OnDestroy runs.
 */
using UnityEngine;

public class AwakeTime : MonoBehaviour
{
	void Awake()
	{
		Logger.AddMessage("AWAKE called on " + gameObject.name);
	}

	void OnDestroy()
	{
		Logger.AddMessage("OnDestroy called on " + gameObject.name);
	}
}
