using System;
using System.Threading.Tasks;

namespace DraleDex.Threading.Task;

/// <summary>
/// ITask is a wrapper for Task, which allow users to wait for the task to complete, and get the result of the task.
/// The purpose of the ITask is to allow async conversion, but not allow user to write async code,
/// by hiding the async/ await.
/// </summary>
[System.Runtime.CompilerServices.AsyncMethodBuilder(typeof(TaskBuilder))]
public interface ITask
{
    /// <summary>
    /// Indicates whether this Task has completed.
    /// </summary>
    bool IsCompleted { get; }

    /// <summary>
    /// Gets the TaskStatus of this Task.
    /// </summary>
    TaskStatus Status { get; }

    /// <summary>
    /// Waits for the Task to complete execution.
    /// </summary>
    void Wait();

    /// <summary>
    /// Waits for the Task to complete execution within a specified time interval.
    /// </summary>
    /// <param name="timeout">A TimeSpan that represents the number of milliseconds to wait, 
    /// or a TimeSpan that represents -1 milliseconds to wait indefinitely.</param>
    /// <returns>
    /// true if the Task completed execution within the allotted time; otherwise, false.
    /// </returns>
    bool Wait(TimeSpan timeout);
}

[System.Runtime.CompilerServices.AsyncMethodBuilder(typeof(TaskBuilder<>))]
public interface ITask<out TResult> : ITask
{
    /// <summary>
    /// Gets the result value of this Task&lt;TResult&gt;.
    /// </summary>
    TResult Result { get; }
}
