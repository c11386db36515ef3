/*
 * Describes one error underline as a screen rectangle with its line height, color and id, plus a
 * visibility that notifies bound views when it changes. Two instances are equal when the id and
 * the rectangle match. Color, line height and visibility are ignored when comparing or hashing, so
 * an error whose visibility was toggled still matches its earlier copy.
 */
using System.ComponentModel;
using System.Windows;

namespace DraleDex.Common.Models;

/// <summary>
/// Represents a red line error in the text.
/// </summary>
public class RedLineError : INotifyPropertyChanged
{
    /// <summary>
    /// The height of the error area.
    /// </summary>
    public double Height { get; set; }

    /// <summary>
    /// The width of the error area.
    /// </summary>
    public double Width { get; set; }

    /// <summary>
    /// The top position of the error area.
    /// </summary>
    public double Top { get; set; }

    /// <summary>
    /// The left position of the error area.
    /// </summary>
    public double Left { get; set; }

    /// <summary>
    /// The height of the line displaying the error.
    /// </summary>
    public double LineHeight { get; set; }

    /// <summary>
    /// The color of the error.
    /// </summary>
    public string ErrorColor { get; set; } = string.Empty;

    /// <summary>
    /// The unique identifier of the error.
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Starts Hidden, so a new underline shows only after something sets AreaVisibility.
    /// </summary>
    private Visibility _areaVisibility = Visibility.Hidden;

    /// <summary>
    /// The visibility of the error area.
    /// </summary>
    public Visibility AreaVisibility
    {
        get => _areaVisibility;
        set
        {
            _areaVisibility = value;
            // Raises PropertyChanged on every set, even when the value is unchanged. The other
            // properties raise no notification, so bound views only follow visibility.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AreaVisibility)));
        }
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>True if the specified object is equal to the current object; otherwise, false.</returns>
    public override bool Equals(object? obj)
    {
        if (obj is not RedLineError error)
        {
            return false;
        }

        // Positions use exact double equality, so an area shifted by even a fraction of a unit
        // counts as a different error.
        return Id == error.Id &&
               Top == error.Top &&
               Left == error.Left &&
               Height == error.Height &&
               Width == error.Width;
    }

    /// <summary>
    /// Serves as a hash function for the RedLineError class.
    /// </summary>
    /// <returns>A hash code for the current RedLineError.</returns>
    public override int GetHashCode()
    {
        // Hashes the same five fields that Equals compares, so equal errors get equal hash codes
        // in sets and dictionaries.
        return HashCode.Combine(Id, Top, Left, Height, Width);
    }

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;
}
