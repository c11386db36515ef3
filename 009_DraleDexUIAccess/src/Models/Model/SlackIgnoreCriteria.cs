using DraleDex.UIAccess.Helpers;

namespace DraleDex.UIAccess.Models.Model;

internal static class SlackIgnoreCriteria
{
  /// <summary>
  /// Slack DOM sections that should not receive DraleDex underlines.
  /// </summary>
  internal static readonly IgnoreCriterion[] All =
  [
    new IgnoreCriterion(IgnoreField.AriaRole, ["code"]),
    new IgnoreCriterion(IgnoreField.AriaRole, ["link"]),
    new IgnoreCriterion(IgnoreField.ClassName, ["code-block"]),
    new IgnoreCriterion(IgnoreField.LocalizedControlType,
      ["blockquote", "block quote"]),
    new IgnoreCriterion(IgnoreField.ControlTypeId,
      [50005.ToString()]),
  ];
}
