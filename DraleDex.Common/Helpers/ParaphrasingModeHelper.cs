/*
 * Builds the fixed catalog of paraphrasing modes as ToolboxOption entries. Each entry pairs a
 * ParaphrasingCommand with its icon, automation id and supported languages, and most entries also
 * carry localized text for the unavailable state. Because the list is a static field, its icons
 * and localized strings are produced once, the first time the type is used, and every reader
 * shares them. Whether a user may use a mode is decided elsewhere from FreeUserAvailable, as in
 * ParaphrasingLimits.IsModeAvailable.
 */
using DraleDex.Common.Models;
using DraleDex.Common.Models.CoreChecker;
using DraleDex.LanguageResource;

namespace DraleDex.Common.Helpers;

/// <summary>
/// Only the static Modes field lives here, and no instance state is used.
/// </summary>
public class ParaphrasingModeHelper
{
    /// <summary>
    /// Entries keep the order written here, but their Ids are not sequential (Standard is 2,
    /// Fluency 0, Academic 99), so look entries up by Id or by command, not by index. Only Standard
    /// and Fluency set FreeUserAvailable to true, and they carry no NotAvailableHeader or
    /// NotAvailableMessage. The other seven leave FreeUserAvailable at its default and supply both
    /// texts. Humanize maps to ParaphrasingCommand.Natural, so its EnglishName and command name
    /// differ.
    /// </summary>
    public static readonly List<ToolboxOption> Modes = new()
    {
        new ParaphrasingMode
        {
            // Each entry passes its EnglishName to GetParaphrasingModeIcon and uses that name plus
            // "Mode" as its AutomationId. Where present, the name is also the suffix of the
            // NotAvailableHeader and NotAvailableMessage keys, so keep all of these in step when
            // renaming or adding a mode. Standard alone lists 23 languages, and Fluency and
            // Humanize list only English. The six-language entries repeat the same English-named
            // list, so a new language must be added to each.
            EnglishName = "Standard",
            Id = 2,
            AvailableLanguages = new List<string>
            {
                "Afrikaans",
                "Danish",
                "German",
                "English",
                "Spanish",
                "French",
                "Hindi",
                "Indonesian",
                "Italian",
                "Japanese",
                "Malay",
                "Dutch",
                "Norwegian",
                "Polish",
                "Portuguese",
                "Romanian",
                "Russian",
                "Swedish",
                "Tagalog",
                "Turkish",
                "Ukrainian",
                "Vietnamese",
                "Chinese"
            },
            ParaphrasingCommand = ParaphrasingCommand.Standard,
            Icon = AssetsHelper.GetParaphrasingModeIcon("Standard"),
            AutomationId = "StandardMode",
            FreeUserAvailable = true
        },
        new ParaphrasingMode
        {
            EnglishName = "Fluency",
            Id = 0,
            AvailableLanguages = new List<string> { "English" },
            ParaphrasingCommand = ParaphrasingCommand.Fluency,
            Icon = AssetsHelper.GetParaphrasingModeIcon("Fluency"),
            AutomationId = "FluencyMode",
            FreeUserAvailable = true
        },
        new ParaphrasingMode
        {
            EnglishName = "Humanize",
            Id = 12,
            AvailableLanguages = new List<string> { "English" },
            ParaphrasingCommand = ParaphrasingCommand.Natural,
            Icon = AssetsHelper.GetParaphrasingModeIcon("Humanize"),
            AutomationId = "HumanizeMode",
            NotAvailableHeader = FormattedTextParser.Parse(
                LocalizationProvider.GetLocalizedString("NotAvailableHeaderHumanize")),
            NotAvailableMessage = LocalizationProvider.GetLocalizedString("NotAvailableMessageHumanize")
        },
        new ParaphrasingMode
        {
            EnglishName = "Formal",
            Id = 9,
            AvailableLanguages = new List<string>
                { "English", "German", "Spanish", "French", "Dutch", "Portuguese" },
            ParaphrasingCommand = ParaphrasingCommand.Formal,
            Icon = AssetsHelper.GetParaphrasingModeIcon("Formal"),
            AutomationId = "FormalMode",
            NotAvailableHeader =
                FormattedTextParser.Parse(LocalizationProvider.GetLocalizedString("NotAvailableHeaderFormal")),
            NotAvailableMessage = LocalizationProvider.GetLocalizedString("NotAvailableMessageFormal")
        },
        new ParaphrasingMode
        {
            EnglishName = "Academic",
            Id = 99,
            AvailableLanguages = new List<string>
                { "English", "German", "Spanish", "French", "Dutch", "Portuguese" },
            ParaphrasingCommand = ParaphrasingCommand.Academic,
            Icon = AssetsHelper.GetParaphrasingModeIcon("Academic"),
            AutomationId = "AcademicMode",
            NotAvailableHeader =
                FormattedTextParser.Parse(LocalizationProvider.GetLocalizedString("NotAvailableHeaderAcademic")),
            NotAvailableMessage = LocalizationProvider.GetLocalizedString("NotAvailableMessageAcademic")
        },
        new ParaphrasingMode
        {
            EnglishName = "Simple",
            Id = 10,
            AvailableLanguages = new List<string>
                { "English", "German", "Spanish", "French", "Dutch", "Portuguese" },
            ParaphrasingCommand = ParaphrasingCommand.Simple,
            Icon = AssetsHelper.GetParaphrasingModeIcon("Simple"),
            AutomationId = "SimpleMode",
            NotAvailableHeader =
                FormattedTextParser.Parse(LocalizationProvider.GetLocalizedString("NotAvailableHeaderSimple")),
            NotAvailableMessage = LocalizationProvider.GetLocalizedString("NotAvailableMessageSimple")
        },
        new ParaphrasingMode
        {
            EnglishName = "Creative",
            Id = 6,
            AvailableLanguages = new List<string>
                { "English", "German", "Spanish", "French", "Dutch", "Portuguese" },
            ParaphrasingCommand = ParaphrasingCommand.Creative,
            Icon = AssetsHelper.GetParaphrasingModeIcon("Creative"),
            AutomationId = "CreativeMode",
            NotAvailableHeader =
                FormattedTextParser.Parse(LocalizationProvider.GetLocalizedString("NotAvailableHeaderCreative")),
            NotAvailableMessage = LocalizationProvider.GetLocalizedString("NotAvailableMessageCreative")
        },
        new ParaphrasingMode
        {
            EnglishName = "Expand",
            Id = 8,
            AvailableLanguages = new List<string>
                { "English", "German", "Spanish", "French", "Dutch", "Portuguese" },
            ParaphrasingCommand = ParaphrasingCommand.Expand,
            Icon = AssetsHelper.GetParaphrasingModeIcon("Expand"),
            AutomationId = "ExpandMode",
            NotAvailableHeader =
                FormattedTextParser.Parse(LocalizationProvider.GetLocalizedString("NotAvailableHeaderExpand")),
            NotAvailableMessage = LocalizationProvider.GetLocalizedString("NotAvailableMessageExpand")
        },
        new ParaphrasingMode
        {
            EnglishName = "Shorten",
            Id = 7,
            AvailableLanguages = new List<string>
                { "English", "German", "Spanish", "French", "Dutch", "Portuguese" },
            ParaphrasingCommand = ParaphrasingCommand.Shorten,
            Icon = AssetsHelper.GetParaphrasingModeIcon("Shorten"),
            AutomationId = "ShortenMode",
            NotAvailableHeader =
                FormattedTextParser.Parse(LocalizationProvider.GetLocalizedString("NotAvailableHeaderShorten")),
            NotAvailableMessage = LocalizationProvider.GetLocalizedString("NotAvailableMessageShorten")
        }
    };
}
