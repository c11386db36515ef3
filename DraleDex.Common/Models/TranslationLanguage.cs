namespace DraleDex.Common.Models;

/// <summary>
/// Represents a language option for the Translation Feature
/// </summary>
/// <remarks>
/// This class extends the <see cref="ToolboxOption"/> class and adds properties specific to language options
/// </remarks>
public class TranslationLanguage : ToolboxOption
{
    /// <summary>
    /// The direction of the language
    /// </summary>
    public string Direction { get; set; }
    /// <summary>
    /// The language code of the language
    /// </summary>
    public string LanguageCode { get; set; }

    /// <summary>
    /// Determines if the language option is for a paraphraser
    /// </summary>
    public bool Paraphraser { get; set; }

    /// <summary>
    /// Determines if the language option is for a premium paraphraser
    /// </summary>
    public bool PremiumParaphraser { get; set; }

    /// <summary>
    /// The localization key for the translation language.
    /// </summary>
    public override string LocalizationKey => LanguageCode;
}
