/*
 * Concrete base for all input types; it holds no data of its own.
 */
using UnityEngine;

public class AITaskInput : IAITaskInput
{
	public AITaskInput()
	{
	}
}
