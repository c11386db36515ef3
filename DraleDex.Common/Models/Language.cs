namespace DraleDex.Common.Models;

/// <summary>
/// A language the checker supports, keyed by its two-letter id ("en").
/// </summary>
public class Language
{
    public string LanguageId { get; set; }
    public string LanguageName { get; set; }
    public bool UsedForMotherTongue { get; set; }
    public bool IsPopularLanguage { get; set; }
}
