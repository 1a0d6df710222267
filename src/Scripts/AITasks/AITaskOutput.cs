/*
 * Base for all output types; each must say how to return to a neutral state through Reset.
 */
using UnityEngine;

public abstract class AITaskOutput : IAITaskOutput
{
	public abstract void Reset();
}
