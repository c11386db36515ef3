/*
 * A selectable entry in the multi-select list: a title and a ticked flag. Each raises a change
 * notification on every set, even when the value is unchanged, so bound checkboxes and labels
 * follow.
 */
using DraleDex.ViewModels;

namespace DraleDex.View.AppSettingsWindow.Components;

public class Node : ViewModelBase
{
    private string? _title;
    private bool _isSelected;

    public Node(string title)
    {
        Title = title;
    }

    public string? Title
    {
        get => _title;
        set
        {
            _title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }
}
