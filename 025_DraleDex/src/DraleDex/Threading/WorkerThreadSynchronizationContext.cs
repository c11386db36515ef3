/*
 * Adapts a worker thread to SynchronizationContext. Post queues the callback through Run and
 * returns at once, while Send runs it through ExecuteSync, inline when already on the worker.
 */
using System.Threading;

namespace DraleDex.Threading;

public sealed class WorkerThreadSynchronizationContext : SynchronizationContext
{
	private readonly IWorkerThread _workerThread;

	public WorkerThreadSynchronizationContext(IWorkerThread workerThread)
	{
		_workerThread = workerThread;
	}

	public override void Post(SendOrPostCallback callback, object state)
	{
		_workerThread.Run(() => callback(state));
	}

	public override void Send(SendOrPostCallback callback, object state)
	{
		_workerThread.ExecuteSync(() => callback(state));
	}
}
