/*
 * Declares the IgnoreField choices and a delegate that checks a text range against an original
 * phrase and context.
 */
using Interop.UIAutomationClient;

namespace DraleDex.UIAccess.Helpers;

internal enum IgnoreField
{
    AriaRole,
    ClassName,
    LocalizedControlType,
    ControlTypeId
}

internal delegate bool TrySelectAndVerifyTextRangeDelegate(IUIAutomationTextPattern textPattern,
    IUIAutomationTextRange textRange,
    string originalPhrase,
    string context);
