/*
 * Mutable value type for a rectangle, with value equality and a hash built from all four fields,
 * so equal rectangles hash alike.
 */
namespace DraleDex.UIAccess.Common.Model;

public struct PositionRectangle {
    public Int32 X { get; set; }
    public Int32 Y { get; set; }
    public Int32 Width { get; set; }
    public Int32 Height { get; set; }
    public override Boolean Equals(Object obj) =>
        obj is PositionRectangle rectangle &&
               this.X == rectangle.X &&
               this.Y == rectangle.Y &&
               this.Width == rectangle.Width &&
               this.Height == rectangle.Height;

    /// <summary>
    /// Typed overload that avoids boxing when a PositionRectangle is passed directly.
    /// </summary>
    public Boolean Equals(PositionRectangle other) => 
        this.X == other.X &&
        this.Y == other.Y &&
        this.Width == other.Width &&
        this.Height == other.Height;

    public override Int32 GetHashCode() => 
        HashCode.Combine(X, Y, Width, Height);

    /// <summary>
    /// Height is printed before Width, unlike the property order.
    /// </summary>
    public override String ToString() =>
        $"PositionRectangle - X: {X} - Y: {Y} - Height: {Height} - Width: {Width}";
}
