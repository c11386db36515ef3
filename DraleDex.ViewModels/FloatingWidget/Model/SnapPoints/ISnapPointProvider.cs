using System.Collections.Generic;
using DraleDex.UIAccess.Common.Model;

namespace DraleDex.ViewModels.FloatingWidget.Model.SnapPoints;

/// <summary>
/// Provides edge-attached snap positions for AI Cursor, clamped on-screen for the given bounds.
/// </summary>
public interface ISnapPointProvider
{
    List<SnapPoint> GetSnapPoints(PositionRectangle textFieldBounds);
}
