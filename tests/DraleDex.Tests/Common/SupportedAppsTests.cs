using DraleDex.Common;

namespace DraleDex.Tests.Common;

public class SupportedAppsTests
{
    [Fact]
    public void ProcessNameMapsToItsSupportedApp()
    {
        Assert.Equal("MS Outlook", CommonMethods.GetSupportedApplicationFromProcessName("olk")?.Name);
    }
}
