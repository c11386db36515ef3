/*
 * Plain data for one login-wall panel: an image, texts and two optional button actions. Every
 * member except LinkText is init-only, so only LinkText can change after construction.
 */
using System;

namespace DraleDex.ViewModels.Common.Models;

public class AIChatLoginWallPanel
{
    public string Image { get; init; } = string.Empty;
    public string Header { get; init; } = string.Empty;
    public string Text { get; init; } = string.Empty;
    public string LinkText { get; set; } = string.Empty;
    public string PrimaryButtonText { get; init; } = string.Empty;
    public string SecondaryButtonText { get; init; } = string.Empty;

    public Action? PrimaryAction { get; init; }
    public Action? SecondaryAction { get; init; }
}
