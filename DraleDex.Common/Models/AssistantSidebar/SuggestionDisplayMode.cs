namespace DraleDex.Common.Models.AssistantSidebar;

/// <summary>
/// Describes what the grammar chip in the assistant sidebar hands off to the editor
/// and the toolbox when clicked. Spelling errors are intra-word (just swap the
/// selection), grammar errors replace the whole enclosing sentence so the suggestion
/// has the context to make sense. See #1421.
/// </summary>
public enum SuggestionDisplayMode
{
    /// <summary>
    /// Seed the next rewrite with the clicked suggestion — editor selects it, toolbox
    /// text area pre-fills with it, AI rewrite flow uses it. Used for spelling errors.
    /// </summary>
    Suggestion,

    /// <summary>
    /// Seed the next rewrite with surrounding sentence context — used for grammar
    /// errors so the AI rewrite can fix the message in context instead of operating
    /// on a sentence fragment. Reserved for the grammar wiring; spelling rows always
    /// pass <see cref="Suggestion"/>.
    /// </summary>
    Context,
}
