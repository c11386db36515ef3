using DraleDex.Tests.Doubles;
using DraleDex.Common.BrandSpecific;
using Galvavio.Extensions;

namespace DraleDex.Tests.Services;

public class ExtensionStatusTests
{
    [Fact]
    public void EdgeStatus_IsReadFromTheDefaultProfile()
    {
        // On Linux LocalApplicationData is $XDG_DATA_HOME, so a temp folder stands in for %LOCALAPPDATA%.
        var localAppData = Directory.CreateTempSubdirectory().FullName;
        var previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", localAppData);
        try
        {
            var profile = Path.Combine(localAppData, "Microsoft", "Edge", "User Data", "Default");
            var version = Path.Combine(profile, "Extensions", "ext1", "1.10.0_0");
            Directory.CreateDirectory(Path.Combine(version, "_locales", "en"));
            Directory.CreateDirectory(Path.Combine(profile, "Extensions", "ext1", "1.9.0_0"));
            File.WriteAllText(Path.Combine(profile, "Preferences"),
                "{\"extensions\":{\"settings\":{\"ext1\":{\"state\":0,\"disable_reasons\":[8]}},\"external_uninstalls\":[\"other\"]}}");
            File.WriteAllText(Path.Combine(version, "manifest.json"), "{\"name\":\"__MSG_appName__\",\"version\":\"1.10.0\"}");
            File.WriteAllText(Path.Combine(version, "_locales", "en", "messages.json"), "{\"appName\":{\"message\":\"Writer\"}}");
            var manager = new ExtensionManagerImpl(new QbSpecificConstants(), new WebExtensionHelper(new NoAnalytics()), new WordExtensionHelper());

            var status = Assert.Single(manager.GetEdgeExtensionStatus("ext1"));

            Assert.Equal(("Stable", "Default", "ext1"), (status.Channel, status.Profile, status.ExtensionId));
            Assert.Equal(("Writer", "1.10.0"), (status.Name, status.Version));
            Assert.True(status.Installed);
            Assert.False(status.Enabled);
            Assert.Equal([8], status.DisabledReasons);
            Assert.False(status.IsExternallyUninstalled);
            Assert.Empty(manager.GetEdgeExtensionStatus("missing"));

            File.WriteAllText(Path.Combine(profile, "Preferences"), "{not json");
            Assert.Null(manager.GetEdgeExtensionStatus("ext1"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
            Directory.Delete(localAppData, recursive: true);
        }
    }
}
