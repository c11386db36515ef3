namespace GalvaVio.View.AssistantSidebar
{
    /// <summary>
    /// The placement a docked window had before the side panel resized it, so it can be put back.
    /// A default instance is not valid.
    /// </summary>
    public struct WindowSnapshot
    {
        public WINDOWPLACEMENT Placement;

        public bool IsValid;
    }
}
