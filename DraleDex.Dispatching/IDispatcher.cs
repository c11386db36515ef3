using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Windows.Threading;

namespace DraleDex.Dispatching
{
    /// <summary>
    /// Access to main UI thread. Avoid unnecessary calls, for performance sake
    /// </summary>
    /// <remarks>
    /// Use SynchronizationContext instead when possible!
    /// </remarks>
    public interface IDispatcher
    {
        bool CheckAccess();
        void VerifyAccess();

        DispatcherOperation BeginInvoke(System.Windows.Threading.DispatcherPriority priority, Delegate method, object arg);

        void Invoke(Action callback, DispatcherPriority priority, System.Threading.CancellationToken cancellationToken);

        void Invoke(System.Action callback);

        [SuppressMessage("Microsoft.Design", "CA1006: DoNotNestGenericTypesInMemberSignatures")]
        DispatcherOperation BeginInvoke(System.Action callback);
    }
}
