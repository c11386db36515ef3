/*
 * Mirrors the tracker's current text selection as observable text and word count, plus derived
 * preview and minimum-length properties. The constructor subscribes to the tracker and applies its
 * current selection immediately. Changes raised on other threads are marshalled onto the WPF
 * dispatcher before Apply runs. Dispose unsubscribes and sets a flag that turns any Apply already
 * queued into a no-op.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using DraleDex.Common.Helpers;
using DraleDex.Common.Services;
using DraleDex.Common.Models.TextSelection;

namespace DraleDex.ViewModels.Common.ViewModels;

public partial class TextSelectionInputViewModel : ObservableObject, IDisposable
{
    private readonly ITextSelectionTracker _tracker;
    private bool _disposed;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Preview)), NotifyPropertyChangedFor(nameof(Excerpt))]
    private string _text = string.Empty;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSelection)), NotifyPropertyChangedFor(nameof(MeetsMinimum)), NotifyPropertyChangedFor(nameof(MissingWordCount))]
    private int _wordCount;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(MeetsMinimum)), NotifyPropertyChangedFor(nameof(MissingWordCount))]
    private int _minimumWordCount;

    public string Preview => TextStatistics.Elide(Text, 34, 12);
    public string Excerpt => TextStatistics.Excerpt(Text, 160);
    public bool HasSelection => WordCount > 0;
    /// <summary>
    /// Stays false when there is no selection, even if MinimumWordCount is zero.
    /// </summary>
    public bool MeetsMinimum => HasSelection && WordCount >= MinimumWordCount;
    /// <summary>
    /// Example: minimum 50 and count 42 gives 8; any count at or above the minimum gives 0.
    /// </summary>
    public int MissingWordCount => Math.Max(0, MinimumWordCount - WordCount);

    public TextSelectionInputViewModel(ITextSelectionTracker tracker)
    {
        _tracker = tracker;
        _tracker.SelectionChanged += OnSelectionChanged;
        Apply(_tracker.Current);
    }

    private void OnSelectionChanged(TrackedTextSelection selection)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        // With no application dispatcher, or when already on the UI thread, the selection is
        // applied synchronously.
        if (dispatcher == null || dispatcher.CheckAccess()) { Apply(selection); return; }
        dispatcher.BeginInvoke(new Action(() => Apply(selection)));
    }

    private void Apply(TrackedTextSelection selection)
    {
        if (_disposed) return;
        // An empty selection is stored as empty text. If the text is unchanged, the method returns
        // early, so WordCount is recomputed only when Text actually changes.
        var text = selection.IsEmpty ? string.Empty : selection.Text;
        if (Text == text) return;
        Text = text;
        WordCount = TextStatistics.CountWords(Text);
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _tracker.SelectionChanged -= OnSelectionChanged;
    }
}
