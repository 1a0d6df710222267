using UnityEngine;

// RaceTrigger shouldn't be used for trigger regions that are complicated, or require additional data to be passed on
// they should only be used for very simple calls, passing just rigid bodies and sending messages to one script object

public class RaceTrigger : MonoBehaviour {
	
	public MonoBehaviour	scriptWithMethodToInvoke = null;
	public string			methodToInvoke = null;
	public float			invokeDelay = 0.0f;
	
	public bool				playerOnly = false;
	
	void OnTriggerEnter(Collider other) {
		if (!enabled)
			return;
		
		if (playerOnly) {
			CarSim carSim = other.GetComponent<CarSim>();
			if (carSim == null)
				return;
			if (carSim.Racer == null)
				return;
			if (!carSim.Racer.IsPlayer())
				return;
		}
		if (scriptWithMethodToInvoke != null) {
			scriptWithMethodToInvoke.Invoke(methodToInvoke, invokeDelay);
		}
	}
}
