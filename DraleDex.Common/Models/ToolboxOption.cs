using System.Collections.Generic;

namespace DraleDex.Common.Models;

/// <summary>
/// Represents an option for the Toolbox
/// </summary>
public class ToolboxOption
{
    /// <summary>
    /// The English name of the option
    /// </summary>
    public string EnglishName { get; set; }
    /// <summary>
    /// The icon of the option
    /// </summary>
    public string Icon { get; set; }
    /// <summary>
    /// True if the option is a dummy option; False otherwise
    /// </summary>
    public bool IsDummy { get; set; }

    /// <summary>
    /// The key for the localized name of the option
    /// </summary>
    public virtual string LocalizationKey => EnglishName;

    /// <summary>
    /// Automation Test ID
    /// </summary>
    public string AutomationId { get; set; }

    /// <summary>
    /// The available languages for the option
    /// </summary>
    public List<string> AvailableLanguages { get; init; } = [];

    /// <summary>
    /// Determines if the option is available for free users
    /// </summary>
    public bool FreeUserAvailable { get; init; }

    /// <summary>
    /// If not available, display a message on the blurred card
    /// </summary>
    public List<FormattedTextSegment> NotAvailableHeader { get; init; } = [];

    /// <summary>
    /// If not available, display a message on the blurred card
    /// </summary>
    public string NotAvailableMessage { get; init; } = string.Empty;
}
