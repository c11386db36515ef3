using DraleDex.UIAccess.Common;
using static DraleDex.Common.Constants;

namespace DraleDex.Common.Extensions;

public static class SupportedProcessExtensions
{
    /// <summary>
    /// Whether a process of this name (as Windows reports it, case-sensitive: "Notepad" is the Windows 11
    /// app, "notepad" the Windows 10 one) is the given supported process.
    /// </summary>
    public static bool HasProcessName(this SupportedProcess process, string processName)
    {
        return processName == process switch
        {
            SupportedProcess.Notepad_Windows11 => AutomationConstants.ProcessNameNotepadW11,
            SupportedProcess.Notepad_Windows10 => AutomationConstants.ProcessNameNotepadW10,
            SupportedProcess.Wordpad => AutomationConstants.ProcessNameWordPad,
            SupportedProcess.Outlook => AutomationConstants.ProcessNameOutlook,
            SupportedProcess.Word => AutomationConstants.ProcessNameWord,
            SupportedProcess.Outlook_365 => AutomationConstants.ProcessNameOutlook365,
            SupportedProcess.WhatsApp => AutomationConstants.ProcessNameWhatsApp,
            SupportedProcess.WhatsApp_WebView => AutomationConstants.ProcessNameWhatsAppWebView,
            SupportedProcess.Slack => AutomationConstants.ProcessNameSlack,
            SupportedProcess.MSTeams => AutomationConstants.ProcessNameMsTeams,
            SupportedProcess.Asana => "Asana",
            SupportedProcess.Telegram => "Telegram",
            SupportedProcess.Thunderbird => "thunderbird",
            _ => null
        };
    }
}
