/*
 * Supplies a badge text and description from localized strings, which are looked up again on every
 * read; the description also has the brand name inserted.
 */
using DraleDex.Common.Helpers;
using DraleDex.LanguageResource;

namespace DraleDex.ViewModels.Common.ViewModels;

public sealed class ParaphrasingWordLimitCardViewModel
{
    public string BadgeText => LocalizationProvider.GetLocalizedString("WordLimitTitle");

    public string Description => BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("WordLimitDescription"));
}
