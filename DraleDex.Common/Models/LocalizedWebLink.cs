/*
 * Holds one web link per supported UI language under a shared key, and picks the link that matches
 * the current application language, falling back to English.
 */
using DraleDex.LanguageResource;

namespace DraleDex.Common.Models;

/// <summary>
/// This class is used to obtain Links specific to languages used
/// </summary>
/// <param name="key">The key of the localized web link</param>
public class LocalizedWebLink(string key)
{
    public string Key { get; } = key;
    public string? LinkEn { get; init; }
    public string? LinkDe { get; init; }
    public string? LinkFr { get; init; }
    public string? LinkEs { get; init; }
    public string? LinkNl { get; init; }
    public string? LinkPt { get; init; }

    public string GetLocalizedLink()
    {
        // English and any language not listed here map to null, which the return line turns into
        // LinkEn.
        string? linkToUse = LocalizationProvider.AppLanguages switch
        {
            LocalizationProvider.CultureLanguagesName.de => LinkDe,
            LocalizationProvider.CultureLanguagesName.fr => LinkFr,
            LocalizationProvider.CultureLanguagesName.es => LinkEs,
            LocalizationProvider.CultureLanguagesName.nl => LinkNl,
            LocalizationProvider.CultureLanguagesName.pt => LinkPt,
            _ => null, // Default will be handled below
        };

        // A missing or empty localized link falls back to LinkEn, and a null LinkEn gives an empty
        // string, so the result is never null. For example, with the app in French and LinkFr
        // unset, LinkEn is returned.
        return string.IsNullOrEmpty(linkToUse) ? LinkEn ?? string.Empty : linkToUse;
    }
}
