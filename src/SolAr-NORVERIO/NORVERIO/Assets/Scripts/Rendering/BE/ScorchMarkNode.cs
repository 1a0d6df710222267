using UnityEngine;

// One scorch mark kept by ScorchMarkManager
public struct ScorchMarkNode
{
	public GameObject gameObject;
	public float startTime;
}
