/*
 * Error-card suggestion kinds: text replacements, additions and removals, plus Login and
 * GetPremium entries.
 */
namespace DraleDex.Common.Models.ErrorCard;

public enum SuggestionType
{
    Replacement,
    WordAddition,
    PunctuationAddition,
    SpaceAddition,
    WordRemoval,
    PunctuationRemoval,
    SpaceRemoval,
    RecommendationSenetenceLevel,
    Login,
    GetPremium
}
