/*
 * Base for every AI task: the Active flag mirrors list membership, Process computes a per-slot
 * output, and Merge folds that output into the list's combined result.
 */
using UnityEngine;

public abstract class AITask : ScriptableObject
{
	public bool Active = false;

	/// <summary>
	/// Returning false asks the owning list to end and drop the task after this frame's merge step.
	/// </summary>
	public abstract bool Process(AIBrain parentBrain, Racer racer, IAITaskInput input, IAITaskOutput output);
	public abstract void Merge(IAITaskOutput input, int numTasks, IAITaskOutput combinedOutput);

	protected AITask()
	{
	}

	public virtual void OnStart(AIBrain parentBrain)
	{
		Active = true;
	}
	public virtual void OnEnd(AIBrain parentBrain)
	{
		Active = false;
	}
	protected virtual void DebugRender(IAITaskInput input, IAITaskOutput output)
	{
	}
}
