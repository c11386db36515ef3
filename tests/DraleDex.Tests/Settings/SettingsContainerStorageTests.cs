using DraleDex.AppSettings.Storage;

namespace DraleDex.Tests.Settings;

public class SettingsContainerStorageTests
{
    [Fact]
    public void StoredValues_ReadBackInTheFormTheSettingsAskFor()
    {
        // A bool written by one setting is read back as a string by another (privacy banner), and vice versa.
        Assert.True(bool.Parse(SettingsContainerStorage.ConvertValue(SettingsContainerStorage.ToStorable(true), string.Empty)));
        Assert.True(SettingsContainerStorage.ConvertValue<bool>("True", false));

        // The preferred languages are a list, which the container can only hold as text.
        var languages = new List<KeyValuePair<string, object>> { new("en", true), new("de", true) };
        var stored = SettingsContainerStorage.ToStorable(languages);
        Assert.IsType<string>(stored);
        var read = SettingsContainerStorage.ConvertValue(stored, new List<KeyValuePair<string, object>>());
        Assert.Equal(["en", "de"], read.Select(pair => pair.Key));

        // What can't be read gives the default.
        Assert.Equal(-1, SettingsContainerStorage.ConvertValue("not a number", -1));
    }
}
