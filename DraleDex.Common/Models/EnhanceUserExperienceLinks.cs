namespace DraleDex.Common.Models;

/// <summary>
/// The localized links of the article that tells how to get the best experience in one app.
/// </summary>
/// <param name="processName">The name of the app the article is about</param>
public class EnhanceUserExperienceLinks(string processName) : LocalizedWebLink(processName)
{
    public string ProcessName => Key;
}
