namespace DraleDex.ViewModels.FloatingWidget.Model.SnapPoints
{
    /// <summary>
    /// Optional visual information for rendering a snap point indicator.
    /// Used when displaying snap point targets during drag (if needed).
    /// </summary>
    public class SnapPointVisuals
    {
        /// <summary>
        /// Gets the default visuals for snap points.
        /// </summary>
        public static SnapPointVisuals Default => new();

        /// <summary>
        /// Gets or sets the opacity for the indicator rectangle.
        /// </summary>
        public double Opacity { get; set; } = 0.3;

        /// <summary>
        /// Gets or sets the border thickness for the indicator rectangle.
        /// </summary>
        public double Thickness { get; set; } = 2.0;

        /// <summary>
        /// Gets or sets the size of the indicator rectangle.
        /// </summary>
        public double IndicatorSize { get; set; } = 12.0;
    }
}
