using System;
using System.Collections.Immutable;

namespace DraleDex.Threading;

/// <summary>
/// Thread-safe, concurrent collection of listeners
/// </summary>
public sealed class ListenerCollection<TListener> where TListener : class
{
	/// <summary>
	/// Calls the passed action on all current listeners
	/// </summary>
	public void ForEach(Action<TListener> action)
	{
		ImmutableList<TListener> currentListeners;
		lock (_lock)
		{
			currentListeners = _listeners;
		}

		foreach (var listener in currentListeners)
		{
			action(listener);
		}
	}

	private readonly object _lock = new object();
	private readonly ImmutableList<TListener> _listeners = ImmutableList.Create<TListener>();
}
