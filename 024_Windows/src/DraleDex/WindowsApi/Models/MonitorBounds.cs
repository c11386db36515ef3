namespace DraleDex.WindowsApi.Models;

/// <summary>
/// A monitor's rectangle in physical pixels.
/// </summary>
public readonly record struct MonitorBounds(int Left, int Top, int Width, int Height);
