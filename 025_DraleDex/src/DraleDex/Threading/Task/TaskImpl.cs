/*
 * Adapts a System.Threading.Tasks.Task to ITask by forwarding completion state, status and
 * blocking waits, with or without a timeout, to the wrapped task.
 */
using System;
using System.Threading.Tasks;

namespace DraleDex.Threading.Task;

public class TaskImpl : ITask
{
	readonly System.Threading.Tasks.Task _task;

	public TaskImpl(System.Threading.Tasks.Task task)
	{
		_task = task;
	}

	public bool IsCompleted => _task.IsCompleted;

	public TaskStatus Status => _task.Status;

	public void Wait()
	{
		_task.Wait();
	}

	public bool Wait(TimeSpan timeout)
	{
		return _task.Wait(timeout);
	}
}
