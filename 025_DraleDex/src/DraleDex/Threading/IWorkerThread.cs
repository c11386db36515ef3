using System;
using System.Threading;

namespace DraleDex.Threading;

public interface IWorkerThread
{
	/// <summary>
	/// Gets whether the current thread is this worker thread
	/// </summary>
	bool IsCurrent { get; }

	/// <summary>
	/// Gets apartment state of thread
	/// </summary>
	ApartmentState ApartmentState { get; }

	/// <summary>
	/// Wakes the thread and causes a NotifyIdle event
	/// </summary>
	void Wake();

	/// <summary>
	/// Executes an action and returns immediately
	/// </summary>
	void Run(Action action);

	/// <summary>
	/// Executes an action and waits for it to finish (unless waitForResult is false);
	/// returns whether it finished in time
	/// </summary>
	bool ExecuteSync(Action action, bool prioritized = false, bool waitForResult = true);

	/// <summary>
	/// Executes an action with timeout and waits for it to finish (unless waitForResult is false)
	/// </summary>
	/// <param name="action">Action to execute</param>
	/// <param name="timeout">Maximum time to wait for completion</param>
	bool ExecuteSync(Action action, TimeSpan timeout, bool prioritized = false, bool waitForResult = true)
		=> ExecuteSync(action, prioritized, waitForResult);
}
