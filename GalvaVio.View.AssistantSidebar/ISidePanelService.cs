using DraleDex.Common.Models;

namespace GalvaVio.View.AssistantSidebar
{
    public interface ISidePanelService
    {
        System.Windows.Window? DockedPanel { get; }

        void Initialize();

        void Shutdown();

        /// <summary>
        /// Toggles the docked sidebar, optionally opening a specific tab.
        /// </summary>
        /// <param name="actionSource">Where the toggle was triggered from.</param>
        /// <param name="targetTab">Optional tab to open.</param>
        void Toggle(string? actionSource = null, AssistantSidebarTab? targetTab = null);

        /// <summary>
        /// Closes the sidebar (if open), optionally restoring the target window.
        /// </summary>
        void CloseAndRestore(bool disableAutoShow = false, bool restoreTarget = false);
    }
}
