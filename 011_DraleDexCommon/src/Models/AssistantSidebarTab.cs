namespace DraleDex.Common.Models;

public enum AssistantSidebarTab
{
    GrammarChecker,
    AIChat,
    Paraphraser
}
