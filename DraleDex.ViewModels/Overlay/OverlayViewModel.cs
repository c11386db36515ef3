using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using DraleDex.Common;
using DraleDex.Common.Models;
using DraleDex.Common.Models.Controller;
using NLog;

namespace DraleDex.ViewModels.Overlay;

/// <summary>
/// The transparent overlay over the checked text field: its position, the underlines of the
/// current errors and the highlight of the sentence the toolbox works on. Cards and mouse
/// listening live elsewhere (ErrorCardViewModel, the controller).
/// </summary>
public class OverlayViewModel : ViewModelBase, IOverlayOps
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private Visibility _overlayVisibility;
    private double _width;
    private double _height;
    private double _left;
    private double _top;
    private readonly ObservableCollection<RedLineError> _redLineErrorList = new();
    private readonly ObservableCollection<RedLineError> _sentenceHighlights = new();

    /// <summary>
    /// Copy of the underlines for hit tests, which arrive on the mouse hook's thread while the
    /// list itself is changed on the UI thread.
    /// </summary>
    private RedLineError[] _hitTestSnapshot = [];

    public string CurrentActiveApplication { get; set; } = string.Empty;

    public Visibility OverlayVisibility
    {
        get => _overlayVisibility;
        set
        {
            _overlayVisibility = value;
            OnPropertyChanged("OverlayVisibility");
        }
    }

    public double Width
    {
        get => _width;
        set
        {
            _width = value;
            OnPropertyChanged("Width");
        }
    }
    public double Height
    {
        get => _height;
        set
        {
            _height = value;
            OnPropertyChanged("Height");
        }
    }
    public double Left
    {
        get => _left;
        set
        {
            _left = value;
            OnPropertyChanged("Left");
        }
    }

    public double Top
    {
        get => _top;
        set
        {
            _top = value;
            OnPropertyChanged("Top");
        }
    }
    public string WinTitle => "OverlayWindow";

    public ReadOnlyObservableCollection<RedLineError> RedLineErrorList { get; }

    /// <summary>
    /// Areas of the sentence the toolbox card works on.
    /// </summary>
    public ReadOnlyObservableCollection<RedLineError> SentenceHighlights { get; }

    public Func<Rectangle>? RequestErrorCardBoundingRectangle { get; set; }
    public Func<Rectangle>? RequestRecommendationCardBoundingRectangle { get; set; }
    public Func<Rectangle>? RequestToolboxCardBoundingRectangle { get; set; }
    public Func<Rectangle>? RequestToolboxDropDownBoundingRectangle { get; set; }
    public Action? EnsureOverlayIsTopmost { get; set; }
    public event Action? TopmostRefreshed;

    public OverlayViewModel()
    {
        OverlayVisibility = Visibility.Visible;

        Width = 10;
        Height = 10;

        RedLineErrorList = new ReadOnlyObservableCollection<RedLineError>(_redLineErrorList);
        SentenceHighlights = new ReadOnlyObservableCollection<RedLineError>(_sentenceHighlights);
    }

    /// <summary>
    /// The area of one on-screen rectangle of an error, relative to the overlay: the line sits
    /// under the area and is a tenth of its height (at least 2).
    /// </summary>
    internal static RedLineError CreateRedLineError(Rectangle pos, double overlayLeft, double overlayTop, string id, string color)
    {
        return new RedLineError
        {
            Width = pos.Width + 2,
            Height = pos.Height - Math.Max(2, pos.Height * 0.1),
            Left = pos.Left - 2 - overlayLeft,
            Top = pos.Top - overlayTop,
            LineHeight = Math.Max(2, pos.Height * 0.1),
            Id = id,
            ErrorColor = color
        };
    }

    public void UpdateRedLineAreaVisibility(bool visible, string? errorId = null)
    {
        RunOnUi(() =>
        {
            foreach (var redLineError in _redLineErrorList.Where(e => errorId == null || e.Id == errorId))
            {
                redLineError.AreaVisibility = visible ? Visibility.Visible : Visibility.Hidden;
            }
        });
    }

    public void RemoveRedLineErrors(string errorId)
    {
        RunOnUi(() =>
        {
            try
            {
                while (_redLineErrorList.Any(e => e.Id == errorId))
                {
                    _redLineErrorList.Remove(_redLineErrorList.First(e => e.Id == errorId));
                }
            }
            catch (Exception)
            {
                Logger.Error("unable to remove " + errorId + " element from list");
            }

            RefreshHitTestSnapshot();
        });
    }

    public void UpdateRedLineErrorList(List<RedLineError> newRedLineList)
    {
        RunOnUi(() =>
        {
            _redLineErrorList.Clear();
            foreach (var redLineError in newRedLineList.Where(redLineError => !_redLineErrorList.Contains(redLineError)))
            {
                _redLineErrorList.Add(redLineError);
            }

            RefreshHitTestSnapshot();
            if (OverlayVisibility == Visibility.Hidden) Show();
        });
    }

    public void ClearErrors()
    {
        RunOnUi(() =>
        {
            try
            {
                _redLineErrorList.Clear();
                RefreshHitTestSnapshot();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to clear errors in overlay");
            }
        });
    }

    public void UpdateOverlayPosition(Rectangle rec)
    {
        Left = rec.Left;
        Top = rec.Top;
        var widthInt = rec.Width;
        var heightInt = rec.Height;
        Width = widthInt;
        Height = heightInt;

        RunOnUi(() =>
        {
            EnsureOverlayIsTopmost?.Invoke();
            TopmostRefreshed?.Invoke();
        });
    }

    public void Hide()
    {
        Logger.Trace("Hide Overlay");
        OverlayVisibility = Visibility.Hidden;
    }

    private void Show()
    {
        Logger.Trace("Show Overlay");
        OverlayVisibility = Visibility.Visible;
    }

    /// <summary>
    /// Builds the sentence's highlight areas from its on-screen positions and shows them.
    /// </summary>
    public void SetSentenceHighlights(MainSentence sentence)
    {
        sentence.Highlights = sentence.Positions
            .Select(pos => CreateRedLineError(pos, Left, Top, string.Empty, sentence.HighlightColor))
            .ToList();
        sentence.Highlights.ForEach(h => h.AreaVisibility = Visibility.Visible);

        ChangeSentenceHighlights(new SentenceHighlightChangeRequest(SentenceHighlightChangeType.SetItems, sentence.Highlights));
    }

    public void ClearSentenceHighlights()
    {
        ChangeSentenceHighlights(new SentenceHighlightChangeRequest(SentenceHighlightChangeType.Clear));
    }

    /// <summary>
    /// The rectangle (relative to the overlay) that covers all the given areas; empty when there are none.
    /// </summary>
    public Rect GetPositionRectfromUnderlins(List<RedLineError> highlights)
    {
        var rect = Rect.Empty;
        foreach (var highlight in highlights)
        {
            rect.Union(new Rect(highlight.Left, highlight.Top, highlight.Width, highlight.Height));
        }

        return rect;
    }

    public bool HitTestUnderlines(System.Drawing.Point screenPoint)
    {
        if (OverlayVisibility != Visibility.Visible) return false;

        var pt = ScreenHelper.ScaleForDpi(screenPoint);
        var left = Left;
        var top = Top;
        return Volatile.Read(ref _hitTestSnapshot).Any(e =>
            pt.X >= left + e.Left && pt.X <= left + e.Left + e.Width &&
            pt.Y >= top + e.Top && pt.Y <= top + e.Top + e.Height + e.LineHeight);
    }

    private void ChangeSentenceHighlights(SentenceHighlightChangeRequest request)
    {
        RunOnUi(() =>
        {
            _sentenceHighlights.Clear();
            if (request.ChangeType == SentenceHighlightChangeType.SetItems && request.Items != null)
            {
                foreach (var item in request.Items)
                {
                    _sentenceHighlights.Add(item);
                }
            }
        });
    }

    private void RefreshHitTestSnapshot() => Volatile.Write(ref _hitTestSnapshot, _redLineErrorList.ToArray());

    /// <summary>
    /// The collections are bound by the overlay window, so they change on its thread.
    /// </summary>
    private static void RunOnUi(Action action)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            action();
            return;
        }

        dispatcher.BeginInvoke(action);
    }
}
