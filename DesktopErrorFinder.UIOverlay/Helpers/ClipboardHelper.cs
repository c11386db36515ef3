/*
 * Captures the text selected in the focused application and forwards it to a web editor, using a
 * Win32 clipboard listener attached to a WPF window. CopyTextAndSend clears the clipboard and sets
 * a flag. The resulting update message makes the handler send Ctrl+C and then read the clipboard
 * in the same call. Reading prefers HTML, then RTF converted to HTML, then plain text. Failed
 * reads are retried, and a toast is shown when every attempt fails.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using DesktopErrorFinder.Analysis;
using DesktopErrorFinder.Common;
using DesktopErrorFinder.LanguageResource;
using Microsoft.Toolkit.Uwp.Notifications;
using NLog;
using RtfPipe;
using Constants = DesktopErrorFinder.Common.Constants;

namespace DesktopErrorFinder.UIOverlay.Helpers;

public class ClipboardHelper
{
    private Window? _mainWindow;
    /// <summary>
    /// Message id posted to windows registered through AddClipboardFormatListener whenever the
    /// clipboard contents change.
    /// </summary>
    private const int WM_CLIPBOARDUPDATE = 0x031D;
    private readonly CommonMethods.OpenWebEditorWithParameter _openWebEditorWithParameter;
    /// <summary>
    /// Together with the next flag, this tracks the two steps of a capture: waiting for the Clear
    /// update, then reading the copied data.
    /// </summary>
    private bool _clearClipboardFlag;
    private bool _copyToClipboardFlag;
    private IAnalyzer _analyzer;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool AddClipboardFormatListener(IntPtr hwnd);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool RemoveClipboardFormatListener(IntPtr hwnd);

    public ClipboardHelper(IAnalyzer analyzer, CommonMethods.OpenWebEditorWithParameter openWebEditorWithParameter)
    {
        _analyzer = analyzer;
        _openWebEditorWithParameter = openWebEditorWithParameter;
    }

    public void RegisterClipboardListener(Window window)
    {
        _mainWindow = window;
        // Uses the window's native handle, so the window must already have one when this is
        // called.
        AddClipboardFormatListener(new WindowInteropHelper(_mainWindow).Handle);
        // Thread-level preprocessing lets the handler see WM_CLIPBOARDUPDATE before normal
        // dispatch.
        ComponentDispatcher.ThreadPreprocessMessage += ThreadPreprocessMessage;
    }

    public void UnregisterClipboardListener()
    {
        // Assumes RegisterClipboardListener ran first; otherwise _mainWindow is null.
        RemoveClipboardFormatListener(new WindowInteropHelper(_mainWindow!).Handle);
        ComponentDispatcher.ThreadPreprocessMessage -= ThreadPreprocessMessage;
    }

    /// <summary>
    /// Clear the clipboard and try to copy the focused text
    /// </summary>
    public void CopyTextAndSend()
    {
        _clearClipboardFlag = true;
        _copyToClipboardFlag = false;
        // Clearing raises its own clipboard update, which starts the capture in
        // ThreadPreprocessMessage.
        Clipboard.Clear();
    }

    private void ThreadPreprocessMessage(ref MSG msg, ref bool handled)
    {
        if (msg.message != WM_CLIPBOARDUPDATE)
            return;

        if (_clearClipboardFlag)
        {
            _clearClipboardFlag = false;
            _copyToClipboardFlag = true;
            // SendWait blocks until the keystroke is processed. Because the copy flag is now set,
            // execution falls through to the read below.
            System.Windows.Forms.SendKeys.SendWait("^c");
        }

        // Updates not started by CopyTextAndSend are ignored, including the later update from the
        // simulated copy and the Clear after forwarding.
        if (!_copyToClipboardFlag)
            return;

        // Resetting both flags before reading makes the clipboard updates that follow no-ops.
        _clearClipboardFlag = false;
        _copyToClipboardFlag = false;
        /*
         * improving the saftey of copy text from target application.
        */

        System.Threading.Thread.Sleep(Constants.ClipboardInitialSleepInterval);

        // Runs as async void, so this handler returns at the first await; exceptions are caught
        // inside the retry loop.
        ReadClipboardAndSendToEditor();
    }

    private async void ReadClipboardAndSendToEditor()
    {
        // Each successful branch returns, so the loop only repeats after an exception.
        for (var i = 0; i < Constants.ClipboardRetryAttempts; i++)
        {
            try
            {
                var getLocalText = Clipboard.GetData(DataFormats.Html);

                if (getLocalText != null)
                {
                    var data = getLocalText.ToString();

                    #region try to wash up de junk - html 5 issues

                    try
                    {
                        if (data!= null)
                        {
                            var stringData = data;
                            // Drops the header that precedes the markup in the HTML clipboard
                            // format. If "<html" is missing, IndexOf gives -1, Substring throws,
                            // and the unmodified text is sent.
                            var firstIndex = data.IndexOf("<html", StringComparison.Ordinal);
                            data = stringData.Substring(firstIndex, stringData.Length - firstIndex);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error("not possible to substring " + e.Message);
                    }

                    #endregion

                    _analyzer.TrackEvent("forward_to_editor_html", "", "", "", "");
                    // The flag is passed true for the HTML and RTF paths and false for plain or
                    // empty text.
                    _openWebEditorWithParameter.Invoke(data, true);
                    Clipboard.Clear();
                    return;
                }

                getLocalText = Clipboard.GetData(DataFormats.Rtf);
                if (getLocalText != null)
                {
                    // Makes legacy code-page encodings available, which RTF content may declare.
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    var dataHtml = Rtf.ToHtml((RtfSource)getLocalText.ToString());
                    _analyzer.TrackEvent("forward_to_editor_rft", "", "", "", "");
                    _openWebEditorWithParameter.Invoke(dataHtml, true);
                    Clipboard.Clear();
                    return;
                }

                var insertText = Clipboard.GetText();
                if (!string.IsNullOrEmpty(insertText))
                {
                    _analyzer.TrackEvent("forward_to_editor_plain", "", "", "", "");
                    _openWebEditorWithParameter.Invoke(insertText, false);
                    Clipboard.Clear();
                    return;
                }
                
                // The clipboard held no usable format; the editor opens empty and no retry
                // happens.
                Clipboard.Clear();
                _openWebEditorWithParameter.Invoke(string.Empty, false);
                return;
            }
            catch (COMException exception)
            {
                // Raised, for example, when another process holds the clipboard open.
                _analyzer.TrackEvent("failed_to_open_clipboard", "", $"trial {i} - {exception.Message}", "", "");
                await Task.Delay(Constants.ClipboardRetrySleepInterval);
            }
            catch (TypeInitializationException ex)
            {
                _analyzer.TrackEvent("rtf_conversion_failed", "", $"trial {i} - {ex.Message}", "", "");
                await Task.Delay(Constants.ClipboardRetrySleepInterval);
            }
            catch (Exception exception)
            {
                _analyzer.TrackEvent("clipboard_error", "", $"trial {i} - {exception.Message}", "", "");
                await Task.Delay(Constants.ClipboardRetrySleepInterval);
            }
        }

        // Reached only after every attempt threw: the editor opens empty and the user gets a short
        // toast.
        _openWebEditorWithParameter.Invoke(string.Empty, false);

        new ToastContentBuilder()
            .AddText(LocalizationProvider.GetLocalizedString("ErrorToastTitle"))
            .AddText(LocalizationProvider.GetLocalizedString("ClipboardAccessFailedMessage"))
            .SetToastDuration(ToastDuration.Short)
            .Show();
    }

    /// <summary>
    /// Used only to log failures when stripping the HTML header.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
}
