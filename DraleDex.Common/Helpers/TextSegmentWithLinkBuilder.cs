using CommunityToolkit.Mvvm.Input;
using DraleDex.Common.Models;

namespace DraleDex.Common.Helpers;

/// <summary>
/// Splits a text into formatted segments where each given link text becomes a clickable segment.
/// </summary>
public static class TextSegmentWithLinkBuilder
{
    /// <summary>
    /// Builds the segments of <paramref name="text"/>. Each link is a dictionary with the keys "text" (the words
    /// shown in the text) and "url"; a click on a link segment calls <paramref name="onLinkClicked"/> with its url.
    /// Link texts that don't occur in the text are skipped.
    /// </summary>
    public static List<FormattedTextSegment> CreateFormattedSegments(
        string text,
        List<IDictionary<string, string>> links,
        Action<string> onLinkClicked)
    {
        var segments = new List<FormattedTextSegment>();
        if (string.IsNullOrEmpty(text))
        {
            return segments;
        }

        var position = 0;
        while (position < text.Length)
        {
            // The link whose text comes first in the rest of the text
            var nextIndex = -1;
            IDictionary<string, string>? nextLink = null;
            foreach (var link in links)
            {
                if (!link.TryGetValue("text", out var linkText) || string.IsNullOrEmpty(linkText))
                {
                    continue;
                }

                var index = text.IndexOf(linkText, position, StringComparison.Ordinal);
                if (index >= 0 && (nextIndex < 0 || index < nextIndex))
                {
                    nextIndex = index;
                    nextLink = link;
                }
            }

            if (nextLink == null)
            {
                segments.Add(new FormattedTextSegment { Text = text[position..] });
                break;
            }

            if (nextIndex > position)
            {
                segments.Add(new FormattedTextSegment { Text = text[position..nextIndex] });
            }

            var url = nextLink.TryGetValue("url", out var linkUrl) ? linkUrl : string.Empty;
            segments.Add(new FormattedTextSegment
            {
                Text = nextLink["text"],
                Command = new RelayCommand(() => onLinkClicked(url))
            });
            position = nextIndex + nextLink["text"].Length;
        }

        return segments;
    }
}
