/*
 * Data holder for a predefined AI chat prompt card, where every string property defaults to empty
 * rather than null.
 */
namespace DraleDex.ViewModels.HostApp.Components.Helpers
{
    public class AiChatPredefinedPromptCard
    {
        public int Id { get; set; }
        public string Header { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
        public string Icon { get; set; } = string.Empty;
        public string PredefinedPrompt { get; set; } = string.Empty;
    }
}
