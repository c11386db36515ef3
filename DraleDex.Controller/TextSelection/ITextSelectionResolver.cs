/*
 * Contract for turning an exact selection request into a tracked selection, or null.
 */
using DraleDex.Common.Models.TextSelection;

namespace DraleDex.Controller.TextSelection;

public interface ITextSelectionResolver
{
    TextSelectionResolutionMode Mode { get; }

    TrackedTextSelection? Resolve(ExactSelectionResolveRequest request);
}
