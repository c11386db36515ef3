/*
 * Exposes the current tracked selection and a SelectionChanged event carrying one.
 */
using System;
using DraleDex.Common.Models.TextSelection;

namespace DraleDex.Common.Services;

public interface ITextSelectionTracker
{
    TrackedTextSelection Current { get; }

    event Action<TrackedTextSelection> SelectionChanged;
}
