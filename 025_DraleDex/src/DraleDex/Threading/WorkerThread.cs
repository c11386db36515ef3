/*
 * Runs one background thread with a Win32 message loop and executes actions handed to it from
 * other threads. EnqueueAction puts an action in a normal or prioritized queue and posts one
 * registered thread message for it, and the loop runs one action per such message. ExecuteAsync
 * and ExecuteSync wrap the action so that a Task reports its outcome. After each burst of messages
 * the loop clears the wake flag and calls OnIdle on the listeners.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using DraleDex.Threading.Task;
using NLog;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;

namespace DraleDex.Threading;

public class WorkerThread : IWorkerThread
{
	private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

	private readonly Thread _backgroundThread;
	/// <summary>
	/// Wake sets this to 1, and the loop sets it back to 0 after draining. As a result, repeated
	/// Wake calls between two idle notifications post only one WM_NULL.
	/// </summary>
	private int _wakeScheduled;
	/// <summary>
	/// Registered once per process, so every WorkerThread uses the same message number to mark
	/// queued-action messages.
	/// </summary>
	private static readonly uint ProcessActionQueueMessage = PInvoke.RegisterWindowMessage("com.draledex.ProcessActionQueue");

	/// <summary>
	/// Default timeout for ExecuteSync operations (3 seconds)
	/// </summary>
	public static readonly TimeSpan DefaultSyncTimeout = TimeSpan.FromSeconds(3);

	/// <summary>
	/// Extended timeout for complex operations (15 seconds)
	/// </summary>
	public static readonly TimeSpan ExtendedSyncTimeout = TimeSpan.FromSeconds(15);


	public uint NativeBackgroundThreadId { get; private set; }
	public ListenerCollection<IWorkerThreadListener> Listeners { get; }

	/// <summary>
	/// Gets whether the current thread is this worker thread
	/// </summary>
	public bool IsCurrent => Environment.CurrentManagedThreadId == _backgroundThread.ManagedThreadId;

	/// <summary>
	/// Gets apartment state of thread
	/// </summary>
	public ApartmentState ApartmentState => _backgroundThread.GetApartmentState();

	private readonly ConcurrentQueue<Action> _prioritizedActionQueue = new ConcurrentQueue<Action>();
	private readonly ConcurrentQueue<Action> _actionQueue = new ConcurrentQueue<Action>();
	private readonly AutoResetEvent _startedEvent = new AutoResetEvent(false);
	private readonly AutoResetEvent _finishedEvent = new AutoResetEvent(false);

	internal WorkerThread(string name, ApartmentState apartmentState)
	{
		Listeners = new ListenerCollection<IWorkerThreadListener>();
		_backgroundThread = new Thread(RunPermanentJob) { Name = name, IsBackground = true };
		_backgroundThread.SetApartmentState(apartmentState);
		_backgroundThread.Start();
		// Blocks until RunPermanentJob has stored NativeBackgroundThreadId and created the message
		// queue. Without this, early posts would target thread id 0 or a thread with no queue.
		_startedEvent.WaitOne();
	}

	~WorkerThread()
	{
		Cleanup();
	}

	public void Wake()
	{
		if (Interlocked.CompareExchange(ref _wakeScheduled, 1, 0) != 0)
			return;
		PInvoke.PostThreadMessage(NativeBackgroundThreadId, PInvoke.WM_NULL, (WPARAM)0, (LPARAM)IntPtr.Zero);
	}

	public void Run(Action action)
	{
		EnqueueAction(action);
	}

	public ITask ExecuteAsync(Action action, bool prioritized = false)
	{
		EnqueueAction(WrapInActionAndTask(action, out var task), prioritized);
		return new TaskImpl(task);
	}

	public bool ExecuteSync(Action action, bool prioritized = false, bool waitForResult = true)
	{
		return ExecuteSync(action, DefaultSyncTimeout, prioritized, waitForResult);
	}

	public bool ExecuteSync(Action action, TimeSpan timeout, bool prioritized = false, bool waitForResult = true)
	{
		// On the worker itself the action runs inline, because waiting on a task that only this
		// thread can complete would block it forever. Exceptions then reach the caller directly.
		if (IsCurrent)
		{
			action.Invoke();
			return true;
		}

		EnqueueAction(WrapInActionAndTask(action, out var task), prioritized);

		if (!waitForResult)
		{
			return false;
		}

		// Task.Wait returns false on timeout, but it throws an AggregateException if the action
		// failed in time, so failures reach the caller.
		if (!task.Wait(timeout))
		{
			Logger.Warn($"ExecuteSync operation timed out after {timeout.TotalSeconds}s on thread {_backgroundThread.Name}. " +
						"This may indicate a deadlock or long-running operation.");

			// After a timeout the action may still run later. If it then fails, the exception is
			// logged because nobody observes the task any more.
			task.ContinueWith(t =>
			{
				Logger.Warn(t.Exception, "Exception from timed-out ExecuteSync operation");
			}, TaskContinuationOptions.OnlyOnFaulted);
			return false;
		}

		return true;
	}

	private void RunPermanentJob()
	{
		NativeBackgroundThreadId = PInvoke.GetCurrentThreadId();

		// create message pump (has to happen in the worker thread to link queue to thread id)
		PInvoke.PeekMessage(out _, HWND.Null, 0, 0, PEEK_MESSAGE_REMOVE_TYPE.PM_NOREMOVE);

		SynchronizationContext.SetSynchronizationContext(new WorkerThreadSynchronizationContext(this));

		// announce started
		_startedEvent.Set();

		ProcessMessages();

		// last announce finished
		_finishedEvent.Set();
	}

	private void ProcessMessages()
	{
		// GetMessage returns false when it retrieves WM_QUIT, which ends the loop. The WM_QUIT
		// check in ProcessWindowMessage handles quit messages that PeekMessage pulls instead.
		while (PInvoke.GetMessage(out var msg, HWND.Null, 0, 0))
		{
			if (!ProcessWindowMessage(ref msg))
				break;

			// Process all remaining messages in queue
			while (PInvoke.PeekMessage(out msg, HWND.Null, 0, 0, PEEK_MESSAGE_REMOVE_TYPE.PM_REMOVE))
			{
				if (!ProcessWindowMessage(ref msg))
					return;
			}

			// allow a wakeup to run actions 
			Interlocked.Exchange(ref _wakeScheduled, 0);
			// Queue is empty - notify listeners about idle state
			SafeNotifyListeners();
		}
	}

	private void SafeNotifyListeners()
	{
		try
		{
			Listeners.ForEach(listener => listener.OnIdle());
		}
		catch (Exception ex)
		{
			Logger.Warn(ex, "Exception in worker thread listener OnIdle callback");
		}
	}

	private bool ProcessWindowMessage(ref MSG msg)
	{
		if (msg.message == PInvoke.WM_QUIT)
		{
			return false; // Signal to exit message loop
		}

		if (msg.message == ProcessActionQueueMessage)
		{
			ProcessQueuedAction();
		}
		else
		{
			try
			{
				PInvoke.TranslateMessage(msg);
				PInvoke.DispatchMessage(msg);
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, $"Exception during message dispatch (message: 0x{msg.message:X4})");
			}
		}
		return true;
	}

	private void ProcessQueuedAction()
	{
		// Each message runs one action, and each EnqueueAction posts one message, so the counts
		// balance. However, a message posted for a normal action may run a waiting prioritized one
		// first.
		var queue = (_prioritizedActionQueue.IsEmpty) ? _actionQueue : _prioritizedActionQueue;

		if (queue.TryDequeue(out var action))
		{
			if (action is null) return;
			try
			{
				action();
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, $"Exception during queued action execution on worker thread");
			}
		}
	}

	private void EnqueueAction(Action action, bool prioritized = false)
	{
		var queue = prioritized ? _prioritizedActionQueue : _actionQueue;

		queue.Enqueue(action);
		PInvoke.PostThreadMessage(NativeBackgroundThreadId, ProcessActionQueueMessage, (WPARAM)0, (LPARAM)IntPtr.Zero);
	}

	private Action WrapInActionAndTask(Action action, out System.Threading.Tasks.Task task)
	{
		var taskCompletionSource = new TaskCompletionSource();

		task = taskCompletionSource.Task;

		// Completes the task with success or with the thrown exception, so action failures go to
		// the task rather than the loop's catch.
		return () =>
		{
			try
			{
				action();
				taskCompletionSource.SetResult();
			}
			catch (Exception ex)
			{
				taskCompletionSource.SetException(ex);
			}
		};
	}

	protected void Cleanup()
	{
		// WM_QUIT ends ProcessMessages, and RunPermanentJob then sets _finishedEvent. The wait
		// gives up after two seconds.
		PInvoke.PostThreadMessage(NativeBackgroundThreadId, PInvoke.WM_QUIT, (WPARAM)0, (LPARAM)IntPtr.Zero);

		// wait until finished
		_finishedEvent.WaitOne(TimeSpan.FromSeconds(2));
	}
}
