using System.Drawing;

namespace DraleDex.Common.Models.Controller;

/// <summary>
/// An error as it is shown on the overlay, by its positions.
/// </summary>
public class ErrorToShow
{
    public List<Rectangle> Positions { get; set; } = new();
}
