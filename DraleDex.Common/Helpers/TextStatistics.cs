using System.Text.RegularExpressions;

namespace DraleDex.Common.Helpers;

/// <summary>
/// Word counts and short one-line forms of a (selected) text.
/// </summary>
public static class TextStatistics
{
    private static readonly Regex WhiteSpaceRegex = new(@"\s+");

    /// <summary>
    /// Number of whitespace-separated words in the text.
    /// </summary>
    public static int CountWords(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return 0;
        }

        return text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;
    }

    /// <summary>
    /// One-line form of the text that keeps its first <paramref name="head"/> and last <paramref name="tail"/>
    /// characters with an ellipsis between them when it is longer.
    /// </summary>
    public static string Elide(string? text, int head = 34, int tail = 12)
    {
        var line = ToSingleLine(text);
        if (line.Length <= head + tail + 1)
        {
            return line;
        }

        return line[..head].TrimEnd() + "…" + line[^tail..].TrimStart();
    }

    /// <summary>
    /// One-line form of the text cut to at most <paramref name="max"/> characters, ending in an ellipsis when cut.
    /// </summary>
    public static string Excerpt(string? text, int max = 160)
    {
        var line = ToSingleLine(text);
        if (line.Length <= max)
        {
            return line;
        }

        return line[..(max - 1)].TrimEnd() + "…";
    }

    private static string ToSingleLine(string? text) =>
        string.IsNullOrEmpty(text) ? string.Empty : WhiteSpaceRegex.Replace(text, " ").Trim();
}
