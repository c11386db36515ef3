namespace DraleDex.ViewModels.Overlay
{
    /// <summary>
    /// This enum represents the different types of changes that can be made to the sentence highlights
    /// </summary>
    internal enum SentenceHighlightChangeType
    {
        SetItems,
        Clear
    }
}
