/*
 * Lists element attributes that mark sections excluded from underlines: the code and link ARIA
 * roles, the code-block class, two block-quote control type names, and one control type id.
 */
using DraleDex.UIAccess.Helpers;

namespace DraleDex.UIAccess.Models.Model;

internal static class SlackIgnoreCriteria
{
  /// <summary>
  /// Slack DOM sections that should not receive DraleDex underlines.
  /// </summary>
  internal static readonly IgnoreCriterion[] All =
  [
    new IgnoreCriterion(IgnoreField.AriaRole, new ExactMatch<string>("code")),
    new IgnoreCriterion(IgnoreField.AriaRole, new ExactMatch<string>("link")),
    new IgnoreCriterion(IgnoreField.ClassName, new ExactMatch<string>("code-block")),
    new IgnoreCriterion(IgnoreField.LocalizedControlType,
      new InMatch<string>(["blockquote", "block quote"])),
    new IgnoreCriterion(IgnoreField.ControlTypeId,
      new ExactMatch<string>(50005.ToString())),
  ];
}
