using System.Text;
using DraleDex.UIAccess;
using DraleDex.UIAccess.AppArchetypes;
using DraleDex.UIAccess.Bridge;

namespace DraleDex.Tests.UIAccess;

public class BridgeAndArchetypeTests
{
    [Fact]
    public void BridgePayload_ParsesBase64OrPlainJson_MergesFlatUtm_AndRejectsIncompleteOnes()
    {
        const string json = """{"v":1,"tracking_id":"t-1","utm_source":"mail","token":"old","custom_token":"new"}""";

        Assert.True(BridgePayload.TryParse(Convert.ToBase64String(Encoding.UTF8.GetBytes(json)), out var payload));
        Assert.Equal("t-1", payload.DeviceId);
        Assert.Equal("mail", payload.Utm.Source);
        Assert.Equal("new", payload.Token);
        Assert.True(BridgePayload.TryParse(json, out _));

        Assert.False(BridgePayload.TryParse("""{"device_id":"d"}""", out _));
        Assert.False(BridgePayload.TryParse("""{"v":1,"ts":5}""", out _));
        Assert.False(BridgePayload.TryParse("not a payload", out _));
    }

    [Theory]
    [InlineData("Notepad", false, typeof(Win11NotepadArchetype))]
    [InlineData("notepad", false, typeof(Win10NotepadArchetype))]
    [InlineData("WINWORD", false, typeof(WordArchetype))]
    [InlineData("WINWORD", true, typeof(WordArchetypeV2))]
    [InlineData("chrome", false, null)]
    public void GetAppArchetype_ChoosesTheArchetypeByProcessName(string processName, bool testingGroup, Type? expected)
    {
        var archetype = AppArchetypeHelper.GetAppArchetype(FakeElement.Create(), processName, testingGroup);

        Assert.Equal(expected, archetype?.GetType());
    }
}
