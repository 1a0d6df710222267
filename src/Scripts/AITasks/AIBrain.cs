/*
 * Runs one AI driver as three layered task lists: strategy, then navigation, then control. Each
 * frame, RunTask fills the strategy input from the racer and runs that list. Its merged output is
 * converted into the navigation input, and the navigation output is converted into the control
 * input. UpdateVehicleInputs then copies the merged control output onto the vehicle's inputs. The
 * Add and Remove methods keep each task's Active flag in step with its list membership, and tasks
 * use the shared Spline field to pass spline changes between frames.
 */
using UnityEngine;

public class AIBrain
{
	/// <summary>
	/// Fixed capacities for the three lists. Each value sizes a task array and an output workspace
	/// in the constructor, so a list can never hold more tasks than this.
	/// </summary>
	private const int m_kMAX_CONTROL_TASKS = 4;
	private const int m_kMAX_NAVIGATION_TASKS = 4;
	private const int m_kMAX_STRATEGY_TASKS = 6;

	private enum EAITaskTreeType
	{
		eAITaskTree_Control,
		eAITaskTree_Navigation,
		eAITaskTree_Strategy
	}

	public AITaskList<AITaskControlInput, AITaskControlOutput> ControlTaskList;
	public AITaskList<AITaskNavigationInput, AITaskNavigationOutput> NavigationTaskList;
	public AITaskList<AITaskStrategyInput, AITaskStrategyOutput> StrategyTaskList;
	public Spline Spline;

	/// <summary>
	/// OnStart runs before the list insert, so the task is already Active when it joins. If the
	/// list is full, AddTask returns silently, yet the task stays marked Active.
	/// </summary>
	public void AddControlTask(AITask task)
	{
		DebugAssert.Assert(!task.Active, "(re)adding an active task");
		task.OnStart(this);
		ControlTaskList.AddTask(task);
	}

	public void AddNavigationTask(AITask task)
	{
		DebugAssert.Assert(!task.Active, "(re)adding an active task");
		task.OnStart(this);
		NavigationTaskList.AddTask(task);
	}

	public void AddStrategyTask(AITask task)
	{
		// The base OnStart sets Active to true, so the second assert only fails when an override
		// skips the base call.
		const bool expectedActive = true;
		DebugAssert.Assert(!task.Active, "(re)adding an active task");
		task.OnStart(this);
		StrategyTaskList.AddTask(task);
		DebugAssert.Assert(task.Active == expectedActive, "task not active");
	}

	/// <summary>
	/// The task is taken out of the list before OnEnd runs. This order lets an OnEnd override
	/// remove further tasks, as AITaskControlCar does with its turn task.
	/// </summary>
	public void RemoveControlTask(AITask task)
	{
		const bool expectedActive = true;
		DebugAssert.Assert(task.Active == expectedActive, "removing inactive task");
		ControlTaskList.RemoveTask(task);
		task.OnEnd(this);
		DebugAssert.Assert(!task.Active, "task still active");
	}

	public void RemoveNavigationTask(AITask task)
	{
		const bool expectedActive = true;
		DebugAssert.Assert(task.Active == expectedActive, "removing inactive task");
		NavigationTaskList.RemoveTask(task);
		task.OnEnd(this);
		DebugAssert.Assert(!task.Active, "task still active");
	}

	public void RemoveStrategyTask(AITask task)
	{
		const bool expectedActive = true;
		DebugAssert.Assert(task.Active == expectedActive, "removing inactive task");
		StrategyTaskList.RemoveTask(task);
		task.OnEnd(this);
		DebugAssert.Assert(!task.Active, "task still active");
	}

	/// <summary>
	/// The order is fixed because each layer's input is built from the previous layer's merged
	/// output. A list with no tasks passes on whatever its OutputData last held, which is reset
	/// only when RemoveTask empties the list.
	/// </summary>
	public void RunTask(Racer racer)
	{
		AITaskStrategyInput newStrategyInput = new AITaskStrategyInput();
		newStrategyInput.VehiclePosition = racer.Position;
		newStrategyInput.VehicleDirection = racer.Direction;
		newStrategyInput.VehicleVelocity = racer.Velocity;
		StrategyTaskList.InputData = newStrategyInput;
		StrategyTaskList.RunTaskList(this, racer);
		// The explicit operators allocate a new input object on every call, so nothing from the
		// previous frame's input carries over.
		NavigationTaskList.InputData = (AITaskNavigationInput)StrategyTaskList.OutputData;
		NavigationTaskList.RunTaskList(this, racer);
		ControlTaskList.InputData = (AITaskControlInput)NavigationTaskList.OutputData;
		ControlTaskList.RunTaskList(this, racer);
	}

	/// <summary>
	/// Call this after RunTask. It reads the merged control output as it stands, including a reset
	/// state when no control tasks remain.
	/// </summary>
	public void UpdateVehicleInputs(VehicleInput output)
	{
		AITaskControlOutput controlOutput = ControlTaskList.OutputData;
		output.Steering = controlOutput.Steering;
		output.Brake = controlOutput.Brake;
		output.HandBrake = controlOutput.HandBrake;
		output.Accelerator = controlOutput.Accelerator;
		output.Fire = controlOutput.Fire;
		output.DropBehind = controlOutput.DropBehind;
		output.FireAbility = controlOutput.FireAbility;
	}

	/// <summary>
	/// Navigation writes this whenever the spline interpolator moves onto a different spline, so
	/// the next frame starts on the new one.
	/// </summary>
	public void UpdateSpline(Spline transferSpline)
	{
		Spline = transferSpline;
	}

    public void DumpTasksFromBrain()
    {
        NavigationTaskList.DumpActiveTasks();
        ControlTaskList.DumpActiveTasks();
        StrategyTaskList.DumpActiveTasks();
    }

    public int GetNumTasks()
    {
        return (NavigationTaskList.NumTasks + ControlTaskList.NumTasks + StrategyTaskList.NumTasks);
    }

	/// <summary>
	/// Each list receives one combined output plus one scratch output per task slot. Task i always
	/// writes into workspace slot i before the merge step.
	/// </summary>
	public AIBrain()
	{
		/// Control
		AITaskControlOutput controlOutput = new AITaskControlOutput();
		AITaskControlOutput[] controlOutputWorkspace = new AITaskControlOutput[m_kMAX_CONTROL_TASKS];
		for (int i = 0; i < m_kMAX_CONTROL_TASKS; ++i)
			controlOutputWorkspace[i] = new AITaskControlOutput();
		ControlTaskList = new AITaskList<AITaskControlInput, AITaskControlOutput>(m_kMAX_CONTROL_TASKS, controlOutput, controlOutputWorkspace);

		AITaskNavigationOutput navigationOutput = new AITaskNavigationOutput();
		AITaskNavigationOutput[] navigationOutputWorkspace = new AITaskNavigationOutput[m_kMAX_NAVIGATION_TASKS];
		for (int i = 0; i < m_kMAX_NAVIGATION_TASKS; ++i)
			navigationOutputWorkspace[i] = new AITaskNavigationOutput();
		NavigationTaskList = new AITaskList<AITaskNavigationInput, AITaskNavigationOutput>(m_kMAX_NAVIGATION_TASKS, navigationOutput, navigationOutputWorkspace);

		AITaskStrategyOutput strategyOutput = new AITaskStrategyOutput();
		AITaskStrategyOutput[] strategyOutputWorkspace = new AITaskStrategyOutput[m_kMAX_STRATEGY_TASKS];
		for (int i = 0; i < m_kMAX_STRATEGY_TASKS; ++i)
			strategyOutputWorkspace[i] = new AITaskStrategyOutput();
		StrategyTaskList = new AITaskList<AITaskStrategyInput, AITaskStrategyOutput>(m_kMAX_STRATEGY_TASKS, strategyOutput, strategyOutputWorkspace);
	}
}
