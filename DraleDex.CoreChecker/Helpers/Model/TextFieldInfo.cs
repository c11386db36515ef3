using DraleDex.Common.Models.CoreChecker;

namespace DraleDex.CoreChecker.Helpers.Model;

/// <summary>
/// What the core needs to know about a text field and its user to check it
/// </summary>
public class TextFieldInfo
{
    public string TextId { get; set; } = string.Empty;

    public User User { get; set; }

    public bool IsPremium { get; set; }

    /// <summary>
    /// Language codes ("en", "de", ...)
    /// </summary>
    public string[] PreferredLanguages { get; set; } = [];

    public Language MotherTongue { get; set; } = new();

    public bool IsPickyMode { get; set; }

    public string LanguageVariantEnglish { get; set; } = string.Empty;

    public string LanguageVariantGerman { get; set; } = string.Empty;

    public string LanguageVariantCatalan { get; set; } = string.Empty;

    public string LanguageVariantPortuguese { get; set; } = string.Empty;

    public bool IsLanguageForced { get; set; }
}
