/*
 * Three distinct tabs; Commands and AiChatHistory alias GrammarChecker, AiChatbot aliases AIChat.
 */
namespace DraleDex.Common.Models;

public enum AssistantSidebarTab
{
    GrammarChecker,
    AIChat,
    Paraphraser,
    Commands = GrammarChecker,
    AiChatbot = AIChat,
    AiChatHistory = GrammarChecker
}
