/*
 * Keeps one WorkerThread per name, created on the first request under a lock on the dictionary.
 * The apartment state applies only to that first request; later callers get the existing thread.
 */
using System.Collections.Generic;
using System.Threading;

namespace DraleDex.Threading;

public static class WorkerThreadFactory
{
	public static WorkerThread GetThread(string name, ApartmentState apartmentState = ApartmentState.MTA)
	{
		lock (_threads)
		{
			if (_threads.TryGetValue(name, out var thread))
				return thread;

			var newThread = new WorkerThread(name, apartmentState);
			_threads[name] = newThread;
			return newThread;
		}
	}

	private static IDictionary<string, WorkerThread> _threads = new Dictionary<string, WorkerThread>();
}
