/*
 * Holds a card's formatted headline segments and its description. SetContent replaces both, and
 * each assignment raises its own change notification.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using DraleDex.Common.Models;

namespace DraleDex.ViewModels.Common.ViewModels;

public sealed partial class ParaphrasingModeNotAvailableCardViewModel : ObservableObject
{
    [ObservableProperty]
    private IReadOnlyList<FormattedTextSegment> _headline = [];

    [ObservableProperty]
    private string _description = string.Empty;

    public void SetContent(IReadOnlyList<FormattedTextSegment> headline, string description)
    {
        Headline = headline;
        Description = description;
    }
}
