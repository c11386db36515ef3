namespace DraleDex.ViewModels.FloatingWidget.Model.SnapPoints
{
    /// <summary>
    /// Factory for creating snap point providers.
    /// </summary>
    public class SnapPointProviderFactory
    {
        /// <summary>
        /// Creates a default provider (4 corner snap points).
        /// </summary>
        public static ISnapPointProvider GetDefaultProvider()
        {
            return new DefaultCornerSnapPointProvider();
        }
    }
}
