using Interop.UIAutomationClient;
using NLog;
using System;
using System.Runtime.InteropServices;

namespace DraleDex.UIAccess.Helpers
{
    public class TextReplacementHelper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Message to replace the selected text of an edit control.
        /// EM_REPLACESEL = 0x00C2.
        /// </summary>
        const uint EM_REPLACESEL = 0x00C2;

        /// <summary>
        /// Replaces the full text in a UI Automation element using the ValuePattern.
        /// </summary>
        /// <param name="targetElement">The target automation element.</param>
        /// <param name="replacement">The new text to replace the current text.</param>
        /// <returns>True if the replacement was successful; otherwise, false.</returns>
        public static bool ReplaceFullTextUsingValuePattern(IUIAutomationElement targetElement, string replacement)
        {
            if (targetElement == null)
            {
                return false;
            }

            try
            {
                // Retrieve the ValuePattern from the target element.
                object valuePatternObj = targetElement.GetCurrentPattern(UIA_PatternIds.UIA_ValuePatternId);
                if (valuePatternObj == null)
                {
                    Logger.Debug("The target element does not support ValuePattern.");
                    return false;
                }

                // Cast the retrieved object to IUIAutomationValuePattern.
                if (!(valuePatternObj is IUIAutomationValuePattern valuePattern))
                {
                    Logger.Debug("Failed to cast the pattern object to IUIAutomationValuePattern.");
                    return false;
                }

                valuePattern.SetValue(replacement);

                return true; // Replacement successful.
            }
            catch (Exception ex)
            {
                Logger.Debug("Error setting value: " + ex.Message);
                return false; // Any exception means something went wrong.
            }
        }

        /// <summary>
        /// Replaces the full text in a UI Automation element using the TextPattern.
        /// </summary>
        /// <param name="targetElement">The target automation element.</param>
        /// <param name="replacement">The new text to replace the current text.</param>
        /// <returns>True if the replacement was successful; otherwise, false.</returns>
        public static bool ReplaceFullTextUsingTextPattern(IUIAutomationElement targetElement, string replacement)
        {
            if (targetElement == null)
            {
                return false;
            }

            try
            {
                // Retrieve the TextPattern from the target element.
                object textPatternObj = targetElement.GetCurrentPattern(UIA_PatternIds.UIA_TextPatternId);
                if (textPatternObj == null)
                {
                    Logger.Debug("The target element does not support TextPattern.");
                    return false;
                }

                // Cast the retrieved object to IUIAutomationTextPattern.
                if (!(textPatternObj is IUIAutomationTextPattern textPattern))
                {
                    Logger.Debug("Failed to cast the pattern object to IUIAutomationTextPattern.");
                    return false;
                }

                // Retrieve the document range from the TextPattern.
                IUIAutomationTextRange docRange = textPattern.DocumentRange;
                if (docRange == null)
                {
                    Logger.Debug("Failed to get document range.");
                    return false;
                }
                docRange.Select();

                // Replace the selected text using the clipboard.
                return ReplaceUsingClipboard(replacement);
            }
            catch (Exception ex)
            {
                Logger.Debug("Error replacing full text using TextPattern: " + ex.Message);
                return false; // Any exception means something went wrong.
            }
        }

        /// <summary>
        /// Replaces text in a UI Automation element using the ValuePattern. 
        /// It verifies that the text at the given indices matches the expected original phrase before replacing.
        /// </summary>
        /// <param name="targetElement">The target automation element.</param>
        /// <param name="start">The start index of the text to replace.</param>
        /// <param name="end">The end index of the text to replace.</param>
        /// <param name="originalPhrase">The original phrase expected at the given range.</param>
        /// <param name="replacement">The new text to replace the original phrase.</param>
        /// <returns>True if the replacement was successful; otherwise, false.</returns>
        public static bool ReplaceUsingValuePattern(
            IUIAutomationElement targetElement,
            int start,
            int end,
            int range,
            string originalPhrase,
            string replacement)
        {
            if (targetElement == null)
            {
                return false;
            }
            
            try
            {
                // Retrieve the ValuePattern from the target element.
                object valuePatternObj = targetElement.GetCurrentPattern(UIA_PatternIds.UIA_ValuePatternId);
                if (valuePatternObj == null)
                {
                    Logger.Debug("The target element does not support ValuePattern.");
                    return false;
                }

                // Cast the retrieved object to IUIAutomationValuePattern.
                if (!(valuePatternObj is IUIAutomationValuePattern valuePattern))
                {
                    Logger.Debug("Failed to cast the pattern object to IUIAutomationValuePattern.");
                    return false;
                }

                // Retrieve the value (text) from the control.
                string currentText = valuePattern.CurrentValue;
                if (string.IsNullOrEmpty(currentText))
                {
                    Logger.Debug("The current text is null or empty.");
                    return false;
                }

                // Validate the provided indices.
                if (start < 0 || end > currentText.Length || start > end)
                {
                    Logger.Debug("Invalid start or end indices.");
                    return false;
                }

                // Extract the substring and verify that it matches the original phrase exactly.
                string foundText = currentText.Substring(start, end - start);
                if (!string.Equals(foundText, originalPhrase, StringComparison.Ordinal))
                {
                    Logger.Debug("The text at the specified range does not match the original phrase.");
                    return false;
                }

                // Construct the new full text.
                string newText = currentText.Substring(0, start) + replacement + currentText.Substring(end);

                valuePattern.SetValue(newText);

                return true; // Replacement successful.
            }
            catch (Exception ex)
            {
                Logger.Debug("Error setting value: " + ex.Message);
                return false; // Any exception means something went wrong.
            }
        }

        public static bool ReplaceUsingClipboard(string replacementText)
        {
            bool operationSucceeded = false;

            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    // Retrieves the current data on the clipboard for 500ms.
                    System.Windows.IDataObject backupData = Clipboard.ClipboardHelper.CloneClipboardData(
                        Clipboard.ClipboardHelper.GetClipboardDataObject(10, 50));

                    // Sets the translated text to the clipboard with 10 trials with a 50ms waiting time between each.
                    bool textCopied = Clipboard.ClipboardHelper.TrySetClipboardText(replacementText, 10, 50);
                    if (!textCopied)
                    {
                        Console.WriteLine("Failed to set the replacement text to the clipboard.");
                        return;
                    }

                    // Performs the paste command to replace the selected text.
                    System.Windows.Forms.SendKeys.SendWait("^v");
                    // Wait for the pasting to finish.
                    System.Threading.Thread.Sleep(100);

                    // Restores the original clipboard data.
                    Clipboard.ClipboardHelper.TrySetClipboardData(backupData, 10, 50);

                    operationSucceeded = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error during clipboard-based replacement: " + ex.Message);
                }
            });

            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            thread.Join();

            return operationSucceeded;
        }
        
        public static bool ReplaceUsingSystemMessage(IntPtr currentWindowHandle, string text)
        {
            if (currentWindowHandle == IntPtr.Zero)
            {
                Logger.Debug("Invalid target window handle.");
                return false;
            }
            IntPtr lParam = Marshal.StringToHGlobalAuto(text);
            try
            {
                // Send the replacement message.
                // The wParam parameter = 1 means the replacement can be undone.
                SendMessage(currentWindowHandle, EM_REPLACESEL, (UIntPtr)1, lParam);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Debug("Error setting value: " + ex.Message);
                return false; // Any exception means something went wrong.
            }
            finally
            {
                Marshal.FreeHGlobal(lParam);
            }
        }
    }
}
