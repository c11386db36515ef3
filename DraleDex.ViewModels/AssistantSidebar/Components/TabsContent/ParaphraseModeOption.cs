/*
 * Builds a read-only list of paraphrase mode options by copying the display name, id, free-user
 * flag and not-available texts from each ParaphrasingMode in ParaphrasingModeHelper.Modes.
 */
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using System.Collections.Generic;
using System.Linq;

namespace DraleDex.ViewModels.AssistantSidebar.Components.TabsContent
{
    /// <summary>
    /// Light immutable mirror of the ToolboxOption properties the paraphrase
    /// mode list needs.
    /// </summary>
    public sealed record ParaphraseModeOption(
        string DisplayName,
        int ModeId,
        bool FreeUserAvailable,
        IReadOnlyList<FormattedTextSegment> NotAvailableHeader,
        string NotAvailableMessage)
    {
        public static IReadOnlyList<ParaphraseModeOption> FromToolboxModes()
        {
            var options = new List<ParaphraseModeOption>();
            // OfType skips entries that are null or not ParaphrasingMode, and the rest keep their
            // order in Modes. A new list is built on each call.
            options.AddRange(ParaphrasingModeHelper.Modes
                .OfType<ParaphrasingMode>()
                .Select(mode => new ParaphraseModeOption(
                    mode.EnglishName,
                    mode.Id,
                    mode.FreeUserAvailable,
                    mode.NotAvailableHeader,
                    mode.NotAvailableMessage)));
            // AsReadOnly wraps the list so callers cannot add or remove items through the returned
            // reference.
            return options.AsReadOnly();
        }
    }
}
