using DraleDex.Common;
using static DraleDex.Common.Constants;

namespace DraleDex.Tests.Common;

public class SupportedAppsTests
{
    [Fact]
    public void ProcessNamesMapToTheirSupportedProcessAndApp()
    {
        Assert.Equal(SupportedProcess.Notepad_Windows11, CommonMethods.FindProcessByString("Notepad"));
        Assert.Equal(SupportedProcess.Notepad_Windows10, CommonMethods.FindProcessByString("notepad"));
        Assert.Equal(SupportedProcess.Word, CommonMethods.FindProcessByString("WINWORD"));
        Assert.Null(CommonMethods.FindProcessByString("explorer"));
        Assert.Equal("MS Outlook", CommonMethods.GetSupportedApplicationFromProcessName("olk")?.Name);
    }
}
