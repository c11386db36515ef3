/*
 * Wraps a WPF Dispatcher behind IDispatcher so callers can check thread access and run work on
 * that dispatcher's thread, either blocking or queued. Every member forwards straight to the
 * wrapped dispatcher with no added logic, and the instance keeps no other state.
 */
using System;
using System.Windows.Threading;

namespace DraleDex.Dispatching
{
    /// <summary>
    /// Access to main UI thread. Avoid unnecessary calls, for performance sake
    /// </summary>
    /// <remarks>
    /// Use SynchronizationContext instead when possible!
    /// </remarks>
    public class DispatcherImpl : IDispatcher
    {
        /// <summary>
        /// All calls target the thread this dispatcher belongs to, fixed at construction.
        /// </summary>
        readonly Dispatcher _dispatcher;

        public DispatcherImpl(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        #region IDispatcher Members

        public bool CheckAccess()
        {
            return _dispatcher.CheckAccess();
        }

        /// <summary>
        /// Throws InvalidOperationException off the dispatcher thread, whereas CheckAccess returns
        /// false.
        /// </summary>
        public void VerifyAccess()
        {
            _dispatcher.VerifyAccess();
        }

        public DispatcherOperation BeginInvoke(System.Windows.Threading.DispatcherPriority priority, Delegate method, object arg)
        {
            return _dispatcher.BeginInvoke(priority, method, arg);
        }

        /// <summary>
        /// Blocks the caller until the callback has run on the dispatcher thread.
        /// </summary>
        public void Invoke(System.Action callback, System.Windows.Threading.DispatcherPriority priority, System.Threading.CancellationToken cancellationToken)
        {
            _dispatcher.Invoke(callback, priority, cancellationToken);
        }

        public void Invoke(System.Action callback)
        {
            _dispatcher.Invoke(callback);
        }

        /// <summary>
        /// Returns at once; the operation lets callers wait on or abort the queued callback.
        /// </summary>
        public DispatcherOperation BeginInvoke(System.Action callback)
        {
            return _dispatcher.BeginInvoke(callback);
        }
        #endregion
    }
}
