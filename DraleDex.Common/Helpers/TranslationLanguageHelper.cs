using DraleDex.Common.Models;

namespace DraleDex.Common.Helpers;

/// <summary>
/// Target languages of the toolbox translation, like <see cref="ParaphrasingModeHelper.Modes"/> for paraphrasing.
/// The default languages are shown as tabs, the rest in the "More" list.
/// </summary>
public class TranslationLanguageHelper
{
    public static readonly List<string> DefaultLanguages = new() { "English", "German", "Spanish" };

    public static readonly List<ToolboxOption> Languages = new()
    {
        Create("English", "en-US"),
        Create("German", "de"),
        Create("Spanish", "es"),
        Create("French", "fr"),
        Create("Italian", "it"),
        Create("Dutch", "nl"),
        Create("Polish", "pl"),
        Create("Portuguese", "pt-BR"),
        Create("Russian", "ru"),
        Create("Ukrainian", "uk"),
        Create("Danish", "da"),
        Create("Japanese", "ja")
    };

    private static TranslationLanguage Create(string englishName, string languageCode) => new()
    {
        EnglishName = englishName,
        LanguageCode = languageCode,
        Direction = "ltr",
        Icon = AssetsHelper.GetFlag(languageCode),
        AutomationId = englishName + "Language",
        FreeUserAvailable = true
    };
}
