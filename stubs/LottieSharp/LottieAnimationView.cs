// Stand-in for LottieSharp's LottieAnimationView (a renderer of Lottie JSON animations that can't be had here).
// It draws nothing: it keeps the members the views set (FileName, AutoPlay, RepeatCount), and PlayAnimation()
// ends at once and raises OnStop, so the windows that hide the view when it stops go on as with the real player.
using System.Windows;
using System.Windows.Controls;

namespace LottieSharp.WPF;

public class LottieAnimationView : Control
{
    public static readonly DependencyProperty FileNameProperty =
        DependencyProperty.Register(nameof(FileName), typeof(string), typeof(LottieAnimationView), new PropertyMetadata(null));

    public static readonly DependencyProperty AutoPlayProperty =
        DependencyProperty.Register(nameof(AutoPlay), typeof(bool), typeof(LottieAnimationView), new PropertyMetadata(false));

    public static readonly DependencyProperty RepeatCountProperty =
        DependencyProperty.Register(nameof(RepeatCount), typeof(int), typeof(LottieAnimationView), new PropertyMetadata(0));

    /// <summary>Path of the Lottie JSON file.</summary>
    public string? FileName
    {
        get => (string?)GetValue(FileNameProperty);
        set => SetValue(FileNameProperty, value);
    }

    public bool AutoPlay
    {
        get => (bool)GetValue(AutoPlayProperty);
        set => SetValue(AutoPlayProperty, value);
    }

    /// <summary>-1 repeats forever.</summary>
    public int RepeatCount
    {
        get => (int)GetValue(RepeatCountProperty);
        set => SetValue(RepeatCountProperty, value);
    }

    /// <summary>Raised when an animation stops playing.</summary>
    public event EventHandler? OnStop;

    public void PlayAnimation()
    {
        OnStop?.Invoke(this, EventArgs.Empty);
    }
}
