/*
 * Extension methods that convert UI Automation rectangle forms into PositionRectangle values and
 * filter flat bounding-rectangle arrays down to groups whose values all fit the int range.
 */
using Interop.UIAutomationClient;
using DraleDex.Common;
using DraleDex.UIAccess.Common.Model;
using DraleDex.UIAccess.Models.Model;
using System.Collections.Generic;

namespace DraleDex.UIAccess.Helpers;

public static class RectangleHelper
{
  /// <summary>
  /// Width and height are the right and bottom edges minus left and top.
  /// </summary>
  public static PositionRectangle ToPositionRectangle(this tagRECT tagRect)
  {
    return new PositionRectangle
    {
      X = tagRect.left,
      Y = tagRect.top,
      Height = tagRect.bottom - tagRect.top,
      Width = tagRect.right - tagRect.left
    };
  }

  /// <summary>
  /// Only an array of exactly four values converts, read as left, top, width, height; arrays of
  /// other lengths, including multi-line ones, return default.
  /// </summary>
  public static PositionRectangle ToPositionRectangle(this double[] rectArray)
  {
    if (rectArray.Length == 4)
    {
      return new PositionRectangle
      {
        X = rectArray[0].ToInt(),
        Y = rectArray[1].ToInt(),
        Width = rectArray[2].ToInt(),
        Height = rectArray[3].ToInt()
      };
    }
    return default;
  }

  /// <summary>
  /// UIA BoundingRectangles is a flat double[] of four values per line segment:
  /// left, top, width, height. Invalid segments leave placeholder huge width/height.
  /// </summary>
  public static double[] KeepPlaceableRectangles(this double[]? boundingRectangles)
  {
    if (boundingRectangles is null || boundingRectangles.Length < 4)
      return [];

    var valid = new List<double>(boundingRectangles.Length);

    // Steps four values at a time and drops a trailing partial group, e.g. eight values whose
    // second group holds infinity keep only the first four.
    for (var i = 0; i + 3 < boundingRectangles.Length; i += 4)
    {
      if (IsPlaceable(boundingRectangles[i]) &&
          IsPlaceable(boundingRectangles[i + 1]) &&
          IsPlaceable(boundingRectangles[i + 2]) &&
          IsPlaceable(boundingRectangles[i + 3]))
      {
        valid.Add(boundingRectangles[i]);
        valid.Add(boundingRectangles[i + 1]);
        valid.Add(boundingRectangles[i + 2]);
        valid.Add(boundingRectangles[i + 3]);
      }
    }

    return valid.ToArray();
  }

  /// <summary>
  /// A value passes only if it is finite and strictly inside the int range.
  /// </summary>
  private static bool IsPlaceable(double coordinate)
  {
    return double.IsFinite(coordinate) &&
           coordinate is > int.MinValue and < int.MaxValue;
  }

}
