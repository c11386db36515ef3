using DraleDex.Common.Models.TextSelection;
using DraleDex.UIAccess.Common.Model;

namespace DraleDex.Controller.TextSelection
{
    /// <summary>
    /// Input for a selection resolve: the exact selection captured for the
    /// focused field together with the identity of that field.
    /// </summary>
    public sealed class ExactSelectionResolveRequest
    {
        public bool IsDegenerate { get; init; }
        public ExactTextSelection? Selection { get; init; }
        public string TextId { get; init; } = "";
        public string ProcessName { get; init; } = "";
        public IReadOnlyList<PositionRectangle> ScreenPositions { get; init; }
            = Array.Empty<PositionRectangle>();
    }

    /// <summary>
    /// Turns an exact selection captured for the focused field into a
    /// tracked selection. A degenerate request, a missing selection or an
    /// empty selected text resolves to <see cref="TrackedTextSelection.Empty"/>.
    /// </summary>
    public class ExactTextSelectionResolver : ITextSelectionResolver
    {
        public TextSelectionResolutionMode Mode => TextSelectionResolutionMode.ExactFocusedField;

        public TrackedTextSelection Resolve(ExactSelectionResolveRequest request)
        {
            if (request.IsDegenerate || request.Selection is null
                || string.IsNullOrEmpty(request.Selection.Text))
            {
                return TrackedTextSelection.Empty;
            }

            return new TrackedTextSelection
            {
                Text = request.Selection.Text,
                Start = request.Selection.Start,
                End = request.Selection.End,
                TextId = request.TextId,
                ProcessName = request.ProcessName,
                ScreenPositions = request.ScreenPositions,
                Mode = Mode,
            };
        }
    }
}
