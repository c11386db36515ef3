using System.Collections.Generic;

namespace DraleDex.UIAccess.Helpers;

internal readonly record struct IgnoreCriterion(IgnoreField Field, IReadOnlyList<string> Values);

/// <summary>The one value a criterion matches.</summary>
internal sealed class ExactMatch<T>(T value) : List<T>([value]);

/// <summary>The values a criterion matches, any one of them.</summary>
internal sealed class InMatch<T>(IEnumerable<T> values) : List<T>(values);
