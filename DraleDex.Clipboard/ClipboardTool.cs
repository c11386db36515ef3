/*
 * Grabs the current selection from the focused application and passes it to a callback.
 * CopyTextAndSend clears the clipboard, and ThreadPreprocessMessage answers the resulting
 * WM_CLIPBOARDUPDATE by sending Ctrl+C, then reads the clipboard in the same pass. The read
 * prefers HTML, then RTF converted to HTML, then plain text, and clears the clipboard afterwards.
 * RegisterClipboardListener must run first, or no update reaches ThreadPreprocessMessage.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Toolkit.Uwp.Notifications;
using System.Threading;
using System.Threading.Tasks;
using DraleDex.Clipboard.Native;
using NLog;
using RtfPipe;
using DraleDex.LanguageResource;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using Forms = System.Windows.Forms;
using Window = System.Windows.Window;
using ComponentDispatcher = System.Windows.Interop.ComponentDispatcher;
using ThreadMessageEventHandler = System.Windows.Interop.ThreadMessageEventHandler;
using MSG = System.Windows.Interop.MSG;
using WindowInteropHelper = System.Windows.Interop.WindowInteropHelper;

namespace DraleDex.Clipboard;

using Clipboard = System.Windows.Clipboard;

public class ClipboardTool
{
    /// <summary>
    /// isHtml is true for HTML clipboard data and for RTF converted to HTML, and false for plain or
    /// empty text.
    /// </summary>
    public delegate void ClipboardTextCallback(string text, bool isHtml);

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private Window _mainWindow;
    /// <summary>
    /// Set only by CopyTextAndSend, so only the update caused by its own Clear starts a copy; while
    /// both flags are false, updates are ignored.
    /// </summary>
    private bool _clearClipboardFlag;
    private bool _copyToClipboardFlag;

    private readonly ClipboardTextCallback _callback;

    public ClipboardTool(ClipboardTextCallback clipboardTextCallback)
    {
        _callback = clipboardTextCallback;
    }

    public void RegisterClipboardListener(Window window)
    {
        _mainWindow = window;
        var interopWindow = new WindowInteropHelper(_mainWindow);

        // The listener posts WM_CLIPBOARDUPDATE to this thread's message loop, where
        // ThreadPreprocessMessage picks it up.
        NativeMethods.RegisterClipboardFormatListener(interopWindow.Handle);

        ComponentDispatcher.ThreadPreprocessMessage += ThreadPreprocessMessage;
    }

    public void UnregisterClipboardListener()
    {
        var interopWindow = new WindowInteropHelper(_mainWindow);

        NativeMethods.UnregisterClipboardFormatListener(interopWindow.Handle);

        ComponentDispatcher.ThreadPreprocessMessage -= ThreadPreprocessMessage;
    }

    public void CopyTextAndSend()
    {
        _clearClipboardFlag = true;
        _copyToClipboardFlag = false;

        // Clearing raises a clipboard update, which starts the copy-and-read sequence.
        Clipboard.Clear();
    }

    private void ThreadPreprocessMessage(ref MSG msg, ref bool handled)
    {
        if(msg.message == NativeMethods.WM_CLIPBOARDUPDATE)
        {
            if(_clearClipboardFlag)
            {
                _clearClipboardFlag = false;
                _copyToClipboardFlag = true;

                Forms.SendKeys.SendWait("^c");
            }

            // This is not an else branch, so after the simulated Ctrl+C it runs in the same
            // message. Both flags are reset first, so the updates from the copy and from the later
            // Clear are ignored.
            if(_copyToClipboardFlag)
            {
                _clearClipboardFlag = false;
                _copyToClipboardFlag = false;

                Thread.Sleep(150);

                ReadClipboardAndSendToEditor();
            }
        }
    }

    private async void ReadClipboardAndSendToEditor()
    {
        bool invoked = false;

        for(int i = 0; i < 5; i++)
        {
            try
            {
                object rtfContent = Clipboard.GetData(DataFormats.Html);

                if(rtfContent is not null)
                {
                    string currentString = rtfContent.ToString();

                    try
                    {
                        // CF_HTML data begins with a description header, so the text is cut at the
                        // first "<html". Without that tag, IndexOf gives -1, the slice throws, and
                        // the full string is kept.
                        currentString = currentString?[currentString.IndexOf("<html", StringComparison.Ordinal)..];
                    }
                    catch(Exception u)
                    {
                        Logger.Error("not possible to substring " + u.Message);
                    }

                    invoked = true;
                    _callback.Invoke(currentString, true);
                    Clipboard.Clear();

                    return;
                }

                rtfContent = Clipboard.GetData(DataFormats.Rtf);

                if(rtfContent is not null)
                {
                    // Makes code-page encodings available to the RTF converter, because RTF text
                    // can use legacy code pages.
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                    string htmlContent = Rtf.ToHtml(rtfContent.ToString());

                    invoked = true;
                    _callback.Invoke(htmlContent, true);
                    Clipboard.Clear();

                    return;
                }

                string currentText = Clipboard.GetText();

                if(!string.IsNullOrEmpty(currentText))
                {
                    invoked = true;
                    _callback.Invoke(currentText, false);
                    Clipboard.Clear();

                    return;
                }

                // If the clipboard holds nothing readable, the callback still runs, with empty
                // text.
                invoked = true;
                _callback.Invoke(string.Empty, false);
                Clipboard.Clear();

                return;
            }
            catch(COMException e)
            {
                Logger.Error(e, "Clipboard access failed");

                // Once the callback has run, a later failure such as in Clear is only logged, so
                // the callback never runs twice. Otherwise the read waits 300 ms and retries, for
                // up to five attempts.
                if(invoked)
                {
                    return;
                }

                await Task.Delay(300);
            }
            catch(TypeInitializationException e)
            {
                Logger.Error(e, "Clipboard access failed");
                if(invoked)
                {
                    return;
                }
                await Task.Delay(300);
            }
            catch(Exception e)
            {
                Logger.Error(e, "Clipboard access failed");
                if(invoked)
                {
                    return;
                }
                await Task.Delay(300);
            }
        }

        // All five attempts failed, so the callback gets empty text and an error toast is shown.
        _callback.Invoke(string.Empty, false);

        new ToastContentBuilder()
            .AddText(LocalizationProvider.GetLocalizedString("ErrorToastTitle"))
            .AddText(LocalizationProvider.GetLocalizedString("ClipboardAccessFailedMessage"))
            .SetToastDuration(ToastDuration.Short)
            .Show();
    }
}
