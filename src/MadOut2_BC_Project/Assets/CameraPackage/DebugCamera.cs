using UnityEngine;

// A free-flying camera for development builds: F8 turns it on and off; WASD/QE move it, the right mouse button looks around.
// While running, the CameraManager follows it instead of the race cameras.
public class DebugCamera : MonoBehaviour
{
	public float moveSpeed = 20.0f;
	public float lookSpeed = 3.0f;

	public bool running = false;
	public bool moving = false;

	void Update()
	{
		if (OOB.environment == OOB.Environment.PROD)
		{
			running = false;
			moving = false;
			return;
		}

		if (Input.GetKeyDown(KeyCode.F8))
		{
			running = !running;
			if (running && Camera.main)
			{
				transform.position = Camera.main.transform.position;
				transform.rotation = Camera.main.transform.rotation;
			}
		}

		moving = false;
		if (!running)
		{
			return;
		}

		Vector3 move = Vector3.zero;
		if (Input.GetKey(KeyCode.W)) move += Vector3.forward;
		if (Input.GetKey(KeyCode.S)) move += Vector3.back;
		if (Input.GetKey(KeyCode.A)) move += Vector3.left;
		if (Input.GetKey(KeyCode.D)) move += Vector3.right;
		if (Input.GetKey(KeyCode.E)) move += Vector3.up;
		if (Input.GetKey(KeyCode.Q)) move += Vector3.down;

		if (move != Vector3.zero)
		{
			moving = true;
			transform.Translate(move * moveSpeed * Time.unscaledDeltaTime);
		}

		if (Input.GetMouseButton(1))
		{
			moving = true;
			transform.Rotate(0.0f, Input.GetAxis("Mouse X") * lookSpeed, 0.0f, Space.World);
			transform.Rotate(-Input.GetAxis("Mouse Y") * lookSpeed, 0.0f, 0.0f, Space.Self);
		}
	}
}
