using DraleDex.Common.WebView;

namespace DraleDex.Tests.Common;

public class WebViewCrashRecoveryTests
{
    [Fact]
    public void BrowserExitRecreatesOtherFailuresReloadAndRetriesStopAtTheLimitUntilAPageLoads()
    {
        var recovery = new WebViewCrashRecovery(2);
        WebViewRecoveryAction? Recover(WebViewProcessFailureKind kind, bool recreate = true)
        {
            var action = recovery.TryBeginRecovery(kind, recreate);
            recovery.EndRecovery();
            return action;
        }

        Assert.Equal(WebViewRecoveryAction.None, Recover(WebViewProcessFailureKind.BrowserProcessExited, recreate: false));
        Assert.Equal(WebViewRecoveryAction.Recreate, Recover(WebViewProcessFailureKind.BrowserProcessExited));
        Assert.Equal(WebViewRecoveryAction.Reload, Recover(WebViewProcessFailureKind.RenderProcessUnresponsive));
        Assert.Equal(WebViewRecoveryAction.GiveUp, Recover(WebViewProcessFailureKind.Other));

        recovery.Reset();
        Assert.Equal(WebViewRecoveryAction.Reload, recovery.TryBeginRecovery(WebViewProcessFailureKind.RenderProcessExited, true));
        Assert.Null(recovery.TryBeginRecovery(WebViewProcessFailureKind.RenderProcessExited, true));
    }
}
