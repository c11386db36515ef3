/*
 * Adapts a System.Threading.Tasks.Task<TResult> to ITask<TResult> by forwarding each member to the
 * wrapped task.
 */
using DraleDex.Threading.Task;
using System;
using System.Threading.Tasks;

namespace DraleDex.Threading.Task;

public class TaskProxy<TResult> : ITask<TResult>
{
    private readonly System.Threading.Tasks.Task<TResult> _task;

    public TaskProxy(System.Threading.Tasks.Task<TResult> task)
    {
        _task = task;
    }

    public TResult Result => _task.Result;

    public bool IsCompleted => _task.IsCompleted;

    public TaskStatus Status => _task.Status;

    /// <summary>
    /// Explicit implementation: parameterless Wait is callable only through an ITask reference, not
    /// on TaskProxy directly.
    /// </summary>
    void ITask.Wait()
    {
        _task.Wait();
    }

    public bool Wait(TimeSpan timeout)
    {
        return _task.Wait(timeout);
    }
}
