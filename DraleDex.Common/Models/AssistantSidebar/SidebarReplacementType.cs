/*
 * Three replacement kinds for the sidebar; None is zero and the default.
 */
namespace DraleDex.Common.Models.AssistantSidebar;

public enum SidebarReplacementType
{
    None,
    FullWord,
    Phrase
}
