/*
 * Holds a fixed-capacity ordered list of tasks that share one input. RunTaskList first runs every
 * task into its own output slot. It then merges all slots into OutputData in list order, and
 * finally ends and compacts away the tasks that asked to stop. Removal from outside is only
 * allowed while no run is in progress.
 */
using UnityEngine;

public class AITaskList<TInputClass, TOutputClass>
	where TInputClass : IAITaskInput
    where TOutputClass : IAITaskOutput
{
	private AITask[] TaskList;
	private bool TasksRunning;
	private IAITaskOutput[] outputs;
	/// <summary>
	/// Indices of the tasks whose Process returned false during the current run, in ascending
	/// order.
	/// </summary>
	private int[] exitRequests;

	public AITaskList(int maxTasks, IAITaskOutput outputData, IAITaskOutput[] outputWorkspace)
	{
		TaskList = new AITask[maxTasks];
		OutputData = (TOutputClass)outputData;
		outputs = outputWorkspace;
		exitRequests = new int[maxTasks];
	}

	public IAITaskInput InputData { protected get; set; }
	public TOutputClass OutputData { get; protected set; }
	public int NumTasks { get; protected set; }

	public void AddTask(AITask Task)
	{
		// When the list is full, the task is dropped with no error.
		if (NumTasks == TaskList.Length) return; // can't add any more
		TaskList[NumTasks] = Task;
		++NumTasks;
	}

	/// <summary>
	/// Later entries shift down one place. For example, removing B from [A,B,C] leaves [A,C] with
	/// NumTasks 2.
	/// </summary>
	public bool RemoveTask(AITask Task)
	{
		DebugAssert.Assert(!TasksRunning, "Cannot remove a task when it's parent task list is running");
		bool removed = false;
		for (int i = 0; i < NumTasks; ++i)
		{
			if (removed)
			{
				TaskList[i] = TaskList[i + 1];
			}
			else if (TaskList[i] == Task)
			{
				removed = true;
				--NumTasks;
				if (i < NumTasks)
				{
					TaskList[i] = TaskList[i + 1];
				}
			}
		}
		// An empty list resets its combined output, so downstream layers see neutral data.
		if (NumTasks == 0)
		{
			OutputData.Reset();
		}
		return removed;
	}

	public void RunTaskList(AIBrain parentBrain, Racer racer)
	{
		const bool expectedActive = true;
		int exitRequestCount = 0;
		TasksRunning = true;
		for (int i = 0; i < NumTasks; ++i)
		{
			DebugAssert.Assert(TaskList[i].Active == expectedActive, "task not active");
			// Workspace slot i belongs to position i, not to a particular task. After compaction,
			// a task may write to a different slot.
			bool running = TaskList[i].Process(parentBrain, racer, InputData, outputs[i]);
			if (!running)
				exitRequests[exitRequestCount++] = i;
		}
		// Tasks that asked to exit are still merged this frame.
		for (int i = 0; i < NumTasks; ++i)
		{
			TaskList[i].Merge(outputs[i], NumTasks, OutputData);
		}
		if (exitRequestCount > 0)
		{
			// OnEnd runs in reverse index order before the array is compacted.
			for (int i = exitRequestCount - 1; i >= 0; --i)
			{
				TaskList[exitRequests[i]].OnEnd(parentBrain);
				DebugAssert.Assert(!TaskList[exitRequests[i]].Active, "task still active");
			}
			// The array is compacted by skipping the exiting indices. For example, [A,B,C,D,E]
			// with exits at 1 and 3 becomes [A,C,E], and exitOffset ends at 2.
			int exitOffset = 1;
			int taskIter = exitRequests[0];
			while (taskIter < NumTasks - exitOffset)
			{
				if (exitOffset < exitRequestCount && (taskIter + exitOffset == exitRequests[exitOffset]))
				{
					++exitOffset;
				}
				else
				{
					TaskList[taskIter] = TaskList[taskIter + exitOffset];
					++taskIter;
				}
			}
			NumTasks -= exitOffset;
		}
		TasksRunning = false;
	}

	public void DumpActiveTasks()
	{
		for (int i = 0; i < NumTasks; ++i)
		{
			Debug.Log(TaskList[i].GetType().Name);
		}
	}
}
