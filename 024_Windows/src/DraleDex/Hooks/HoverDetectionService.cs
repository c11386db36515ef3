using System;
using System.Threading;
using NLog;

namespace DraleDex.Hooks;

/// <summary>
/// Turns the underline under the pointer into hover events: <see cref="HoverStarted"/> once the pointer has rested on
/// an underline for the start delay, <see cref="HoverEnded"/> once it has been off it for the end delay. Galvavio
/// opens cards on hover; the other brand opens them on click, so there the service stays silent.
/// </summary>
public class HoverDetectionService : IDisposable
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public const int DefaultHoverStartDelayMs = 100;
    public const int DefaultHoverEndDelayMs = 100;

    private readonly object _sync = new();
    private readonly Timer _timer;
    private string? _candidateId;
    private string? _hoveredId;

    public bool IsHoverEnabled { get; }
    public int HoverStartDelayMs { get; private set; } = DefaultHoverStartDelayMs;
    public int HoverEndDelayMs { get; private set; } = DefaultHoverEndDelayMs;

    /// <summary>The pointer has rested on the underline with this id.</summary>
    public event Action<string>? HoverStarted;

    /// <summary>The pointer has left the underline with this id.</summary>
    public event Action<string>? HoverEnded;

    public HoverDetectionService(bool isGalvavio)
    {
        IsHoverEnabled = isGalvavio;
        _timer = new Timer(OnTimer);
    }

    public void UpdateDelays(int hoverStartDelayMs, int hoverEndDelayMs)
    {
        HoverStartDelayMs = Math.Max(0, hoverStartDelayMs);
        HoverEndDelayMs = Math.Max(0, hoverEndDelayMs);
        Logger.Debug($"Hover delays: Start={HoverStartDelayMs}ms, End={HoverEndDelayMs}ms");
    }

    /// <summary>
    /// Reports the id of the underline under the pointer, null when there is none.
    /// </summary>
    public void Update(string? hoveredId)
    {
        if (!IsHoverEnabled)
        {
            return;
        }

        lock (_sync)
        {
            if (hoveredId == _candidateId)
            {
                return;
            }

            _candidateId = hoveredId;
            if (hoveredId != null && hoveredId == _hoveredId)
            {
                // Back on the hovered underline before the end delay ran out.
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                return;
            }

            if (hoveredId == null && _hoveredId == null)
            {
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                return;
            }

            _timer.Change(hoveredId != null ? HoverStartDelayMs : HoverEndDelayMs, Timeout.Infinite);
        }
    }

    /// <summary>
    /// Forgets the hovered underline without raising events (e.g. when the underlines are cleared).
    /// </summary>
    public void Reset()
    {
        lock (_sync)
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            _candidateId = null;
            _hoveredId = null;
        }
    }

    private void OnTimer(object? state)
    {
        string? ended = null;
        string? started = null;

        lock (_sync)
        {
            if (_candidateId == _hoveredId)
            {
                return;
            }

            ended = _hoveredId;
            started = _candidateId;
            _hoveredId = _candidateId;
        }

        try
        {
            if (ended != null)
            {
                HoverEnded?.Invoke(ended);
            }

            if (started != null)
            {
                HoverStarted?.Invoke(started);
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Hover event handler failed");
        }
    }

    public void Dispose()
    {
        _timer.Dispose();
    }
}
