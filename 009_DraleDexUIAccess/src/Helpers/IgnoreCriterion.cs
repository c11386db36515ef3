using System.Collections.Generic;

namespace DraleDex.UIAccess.Helpers;

internal readonly record struct IgnoreCriterion(IgnoreField Field, IReadOnlyList<string> Values);
