using System.Diagnostics;
using Interop.UIAutomationClient;
using DraleDex.UIAccess.Common.Model;
using NLog;

namespace DraleDex.UIAccess.Helpers;

/// <summary>
/// Resolves spatial criteria against UIA elements in one bounded batch: expand root → filter descendant
/// elements by built-in identity fields → map each match back to a character range on the text
/// pattern. All criteria share a single <c>FindAllBuildCache</c> call.
/// </summary>
internal static class IgnoreRangeResolver
{
    /// <summary>
    /// Hard cap on inspected candidates per refresh, so a pathological document cannot stall the
    /// UI-walking thread that has no cancellation or timeout of its own.
    /// </summary>
    private const int MaxInspectedNodes = 500;

    /// <summary>
    /// Resolves criteria to character ranges within the document.
    /// </summary>
    /// <param name="automation">The UIA instance that created <paramref name="root"/>; must be the same one.</param>
    /// <param name="textPattern">The document's own text pattern.</param>
    /// <param name="root">The application/document root to search.</param>
    /// <param name="criteria">Non-empty criteria list.</param>
    /// <param name="logger">Tracing sink for the "excluded from checking" diagnostic.</param>
    /// <param name="completed">
    /// Set to <c>true</c> only when the search ran to completion, even if it found nothing. A
    /// <c>false</c> result means the walk was interrupted or unusable and the ranges must not be
    /// treated as authoritative.
    /// </param>
    /// <param name="normalizedToRaw">
    /// Optional mapping from a casing-normalized index to its raw-text index (see
    /// <see cref="MapSpans"/>). When supplied, the resolved spans are converted from raw-text
    /// coordinates to casing-normalized coordinates.
    /// </param>
    /// <returns>Character ranges in UTF-16 units within the document, or an empty list.</returns>
    internal static List<TextSpan> Resolve(
        IUIAutomation? automation,
        IUIAutomationTextPattern? textPattern,
        IUIAutomationElement? root,
        IReadOnlyList<IgnoreCriterion> criteria,
        Logger logger,
        out bool completed,
        int[]? normalizedToRaw = null)
    {
        completed = false;

        var results = new List<TextSpan>();
        if (automation == null || textPattern == null || root == null || criteria.Count == 0)
            return results;

        var stopwatch = Stopwatch.StartNew();
        try
        {
            var candidates = FindCandidates(automation, root);
            if (candidates == null)
                return results;

            var document = textPattern.DocumentRange;
            var count = Math.Min(candidates.Length, MaxInspectedNodes);

            for (var i = 0; i < count; i++)
            {
                var element = SafeGetElement(candidates, i);
                if (element == null || !IsIgnoredElement(element, criteria))
                    continue;

                var span = ResolveSpan(textPattern, document, element);
                if (span != null)
                    results.Add(span.Value);
            }

            // Even an empty list is an authoritative answer once the walk completed — it means
            // the document genuinely has no ignored regions.
            if (results.Count == 0)
            {
                completed = candidates.Length <= MaxInspectedNodes;
                return results;
            }

            if (normalizedToRaw != null)
                results = MapSpans(results, normalizedToRaw);

            completed = candidates.Length <= MaxInspectedNodes;

            if (logger.IsTraceEnabled)
                logger.Trace(
                    $"Ignore ranges excluded from checking after {stopwatch.ElapsedMilliseconds}ms " +
                    $"({count} nodes): {string.Join(", ", results.Select(s => $"[{s.Start}..{s.End})"))}");
        }
        catch (Exception ex)
        {
            // An abandoned walk leaves completed unset, so callers do not treat the ranges as authoritative.
            logger.Trace(ex, "Exception while resolving ignore ranges - element may have become stale");
        }

        return results;
    }

    /// <summary>
    /// Returns <c>true</c> when an element's identity matches any of the given criteria.
    /// Pure boolean logic - no UIA calls - and therefore directly unit-testable.
    /// </summary>
    /// <param name="criteria">Non-null criteria list; may be empty, in which case nothing matches.</param>
    /// <param name="ariaRole">The element's cached UIA_AriaRolePropertyId, or null.</param>
    /// <param name="className">The element's cached UIA_ClassNamePropertyId, or null.</param>
    /// <param name="localizedControlType">The element's cached UIA_LocalizedControlTypePropertyId, or null.</param>
    /// <param name="controlTypeId">The element's cached UIA_ControlTypePropertyId.</param>
    internal static bool Matches(
        IReadOnlyList<IgnoreCriterion> criteria,
        string? ariaRole,
        string? className,
        string? localizedControlType,
        int controlTypeId)
    {
        for (var i = 0; i < criteria.Count; i++)
        {
            var criterion = criteria[i];
            if (criterion.Values.Count == 0)
                continue;

            var matched = criterion.Field switch
            {
                IgnoreField.AriaRole => MatchesAnyEquals(ariaRole, criterion.Values),
                IgnoreField.ClassName => MatchesAnyContains(className, criterion.Values),
                IgnoreField.LocalizedControlType => MatchesAnyContains(localizedControlType, criterion.Values),
                IgnoreField.ControlTypeId => MatchesControlTypeId(controlTypeId, criterion.Values),
                _ => false,
            };

            if (matched)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Re-maps spans expressed in raw-text coordinates onto casing-normalized coordinates using a
    /// table that maps each casing-normalized index to its raw-text index. Each endpoint becomes the
    /// first normalized index whose raw index is at or after it.
    /// </summary>
    internal static List<TextSpan> MapSpans(IReadOnlyList<TextSpan> rawSpans, int[] normalizedToRaw)
    {
        var mapped = new List<TextSpan>(rawSpans.Count);
        for (var i = 0; i < rawSpans.Count; i++)
        {
            var span = rawSpans[i];
            var start = FirstIndexAtOrAfter(normalizedToRaw, span.Start);
            var end = FirstIndexAtOrAfter(normalizedToRaw, span.End);
            mapped.Add(new TextSpan(start, end));
        }

        return mapped;
    }

    private static bool MatchesAnyEquals(string? value, IReadOnlyList<string> candidates)
    {
        if (string.IsNullOrEmpty(value))
            return false;

        for (var i = 0; i < candidates.Count; i++)
        {
            if (string.Equals(value, candidates[i], StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }

    private static bool MatchesAnyContains(string? value, IReadOnlyList<string> candidates)
    {
        if (string.IsNullOrEmpty(value))
            return false;

        for (var i = 0; i < candidates.Count; i++)
        {
            if (value.Contains(candidates[i], StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }

    private static bool MatchesControlTypeId(int controlTypeId, IReadOnlyList<string> candidates)
    {
        var id = controlTypeId.ToString();
        for (var i = 0; i < candidates.Count; i++)
        {
            if (string.Equals(id, candidates[i], StringComparison.Ordinal))
                return true;
        }

        return false;
    }

    private static IUIAutomationElementArray? FindCandidates(IUIAutomation automation, IUIAutomationElement root)
    {
        try
        {
            var cacheRequest = automation.CreateCacheRequest();
            cacheRequest.AutomationElementMode = AutomationElementMode.AutomationElementMode_Full;
            cacheRequest.TreeFilter = automation.CreateTrueCondition();
            cacheRequest.AddProperty(30101); // UIA_AriaRolePropertyId
            cacheRequest.AddProperty(30012); // UIA_ClassNamePropertyId
            cacheRequest.AddProperty(30004); // UIA_LocalizedControlTypePropertyId
            cacheRequest.AddProperty(30003); // UIA_ControlTypePropertyId

            return root.FindAllBuildCache(
                TreeScope.TreeScope_Descendants,
                automation.CreateTrueCondition(),
                cacheRequest);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static IUIAutomationElement? SafeGetElement(IUIAutomationElementArray candidates, int index)
    {
        try
        {
            return candidates.GetElement(index);
        }
        catch
        {
            return null;
        }
    }

    private static bool IsIgnoredElement(IUIAutomationElement element, IReadOnlyList<IgnoreCriterion> criteria)
    {
        try
        {
            return Matches(
                criteria,
                element.CachedAriaRole,
                element.CachedClassName,
                element.CachedLocalizedControlType,
                element.CachedControlType);
        }
        catch
        {
            return false;
        }
    }

    private static TextSpan? ResolveSpan(
        IUIAutomationTextPattern textPattern,
        IUIAutomationTextRange document,
        IUIAutomationElement element)
    {
        try
        {
            var child = textPattern.RangeFromChild(element);
            var text = child?.GetText(-1);
            if (string.IsNullOrEmpty(text))
                return null;

            var probe = document.Clone();
            probe.MoveEndpointByRange(
                TextPatternRangeEndpoint.TextPatternRangeEndpoint_End,
                child!,
                TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);

            var start = (probe.GetText(-1) ?? string.Empty).Length;
            return new TextSpan(start, start + text.Length);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Binary search for the index of the first element in the (non-decreasing)
    /// <paramref name="normalizedToRaw"/> table that is at or after <paramref name="rawIndex"/>.
    /// </summary>
    private static int FirstIndexAtOrAfter(int[] normalizedToRaw, int rawIndex)
    {
        var left = 0;
        var right = normalizedToRaw.Length - 1;

        while (left < right)
        {
            var mid = (left + right) / 2;
            if (normalizedToRaw[mid] < rawIndex)
                left = mid + 1;
            else
                right = mid;
        }

        return left;
    }
}
