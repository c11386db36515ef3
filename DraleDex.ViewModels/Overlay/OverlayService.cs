/*
 * Defines an empty signal struct and a highlight-change request whose RedLineError items default
 * to null.
 */
using DraleDex.Common.Models;

namespace DraleDex.ViewModels.Overlay;

internal readonly record struct RedLineSnapshotSignal;

internal record SentenceHighlightChangeRequest(
    DraleDex.ViewModels.Overlay.SentenceHighlightChangeType ChangeType,
    IReadOnlyList<RedLineError>? Items = null);
