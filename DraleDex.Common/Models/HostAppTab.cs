/*
 * Five host tabs; Chat and CheckText alias the AiChat and Home values.
 */
namespace DraleDex.Common.Models;

public enum HostAppTab
{
    Home,
    WritingStudio,
    AiChat,
    Insider,
    Settings,
    Chat = AiChat,
    CheckText = Home
}
