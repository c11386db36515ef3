/*
 * Wraps an AsyncTaskMethodBuilder. The non-generic form exposes the builder's task as an ITask
 * through a new TaskImpl on each read.
 */
using System.Runtime.CompilerServices;

namespace DraleDex.Threading.Task;

public struct TaskBuilder
{
	AsyncTaskMethodBuilder _builder;

	TaskBuilder(AsyncTaskMethodBuilder builder)
	{
		_builder = builder;
	}

	public ITask Task => new TaskImpl(_builder.Task);
}

public struct TaskBuilder<TResult>
{
	AsyncTaskMethodBuilder<TResult> _builder;

	TaskBuilder(AsyncTaskMethodBuilder<TResult> builder)
	{
		_builder = builder;
	}
}
