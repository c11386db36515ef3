namespace DraleDex.ViewModels.AssistantSidebar.Components.TabsContent;

/// <summary>
/// State machine for ParaphraserViewModel.
/// Four explicit states replace the implicit IsLoading/IsPreview/IsResultReady bool combinations.
/// </summary>
public enum ParaphraserState
{
    /// <summary>No work started yet. Editor + Paraphrase button shown.</summary>
    Idle,

    /// <summary>API call in flight. Animated loader shown.</summary>
    Paraphrasing,

    /// <summary>Result ready. Diff view + Use This Version shown.</summary>
    Result,

    /// <summary>Error from API. Retry UI shown.</summary>
    Error
}
