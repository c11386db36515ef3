/*
 * Brush resource keys for a tab's tile and icon accent colours.
 */
using System.Collections.Generic;

namespace DraleDex.ViewModels.AssistantSidebar.Components;

public sealed record SidebarTabAccent(
    IReadOnlyList<string> TileBrushKeys,
    IReadOnlyList<string> IconBrushKeys);
