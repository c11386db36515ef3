using DraleDex.UIAccess.Common.Model;

namespace DraleDex.UIAccess.Helpers;

/// <summary>
/// Helper for monitoring the position of text fields
/// </summary>
internal class TextFieldPositionHelper
{
    private static PositionRectangle? _textFieldPosition;

    /// <summary>
    /// Compares the provided position rectangle with the position of the text field as stored in memory
    /// and updates them with the new value
    /// </summary>
    /// <param name="newPosition">new position rectangle to compare with the stored one</param>
    /// <returns>true if the new position is not the same as the stored position (and a repositioning is therefore necessary)</returns>
    internal static bool HasPositionChanged(PositionRectangle newPosition)
    {
        var result = !newPosition.Equals(_textFieldPosition);
        _textFieldPosition = newPosition;
        return result;
    }
}
