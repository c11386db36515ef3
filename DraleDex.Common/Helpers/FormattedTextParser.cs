/*
 * Splits text into plain and highlighted segments, where a run wrapped in single underscores
 * becomes a highlighted segment without its underscores. Null or empty input gives an empty list.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

using DraleDex.Common.Models;

namespace DraleDex.Common.Helpers;

public static class FormattedTextParser {
    private static readonly Regex UnderscoreRegex = new Regex(@"(_[^_]*_)");

    public static List<FormattedTextSegment> Parse(string? inputText) {
        List<FormattedTextSegment> segments = new List<FormattedTextSegment>();

        if (string.IsNullOrEmpty(inputText)) {
            return segments;
        }

        // The capturing group makes Split keep each matched run, so "a _b_ c" splits into "a ",
        // "_b_" and " c".
        string[] parts = UnderscoreRegex.Split(inputText);

        foreach (string part in parts) {
            if (string.IsNullOrEmpty(part)) {
                continue;
            }

            // "__" becomes an empty highlighted segment, and an unpaired "_" never matches, so it
            // stays in plain text.
            if (part.StartsWith('_') && part.EndsWith('_')) {
                segments.Add(new FormattedTextSegment {
                        Text = part.Substring(1, part.Length - 2),
                        IsHighlighted = true
                });
            } else {
                segments.Add(new FormattedTextSegment {
                        Text = part,
                        IsHighlighted = false
                });
            }
        }

        return segments;
    }
}
