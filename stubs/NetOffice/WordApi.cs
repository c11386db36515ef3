// Stand-in for NetOffice's Word wrapper (NetOffice.WordApi), which drives a running Microsoft Word through COM.
// Word can't be had here, so Application.GetActiveInstance finds no running Word and returns null: the Word
// archetype then takes its UI Automation path. Only the members WordArchetypeV2 calls exist; they do nothing.
using System.Collections;

namespace NetOffice.WordApi
{
    public class Application : IDisposable
    {
        /// <summary>The running Word instance, or null when none runs (always here).</summary>
        public static Application? GetActiveInstance(bool buildCacheBehavior = true) => null;

        public Document? ActiveDocument { get; set; }
        public ProtectedViewWindow? ActiveProtectedViewWindow { get; set; }
        public Selection? Selection { get; set; }

        public void Dispose()
        {
        }
    }

    public class Document : IDisposable
    {
        public Range Content { get; set; } = new();
        public string Name { get; set; } = string.Empty;
        public bool ReadOnly { get; set; }
        public Enums.WdProtectionType ProtectionType { get; set; } = Enums.WdProtectionType.wdNoProtection;
        public Window? ActiveWindow { get; set; }

        public Range Range(int start, int end) => new() { Start = start, End = end };

        public void Dispose()
        {
        }
    }

    public class Range : IDisposable
    {
        public string? Text { get; set; } = string.Empty;
        public int Start { get; set; }
        public int End { get; set; }
        public Find Find { get; } = new();

        public void Collapse(Enums.WdCollapseDirection direction)
        {
        }

        public void Select()
        {
        }

        public void Dispose()
        {
        }
    }

    public class Find
    {
        /// <summary>Word's search; on success Word moves the range to the match. No document here: nothing is found.</summary>
        public bool Execute(string FindText, bool MatchCase, bool MatchWholeWord, bool MatchWildcards,
            bool MatchSoundsLike, bool MatchAllWordForms, bool Forward, Enums.WdFindWrap Wrap) => false;
    }

    public class Selection : IDisposable
    {
        public int Start { get; set; }
        public int End { get; set; }
        public string? Text { get; set; } = string.Empty;
        public Sentences Sentences { get; set; } = new();

        public void EndKey(Enums.WdUnits unit)
        {
        }

        public void Dispose()
        {
        }
    }

    public class Sentences : IEnumerable<Range>
    {
        private readonly List<Range> _items = [];

        public IEnumerator<Range> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Window : IDisposable
    {
        public View? View { get; set; }

        public void Dispose()
        {
        }
    }

    public class View : IDisposable
    {
        public bool ReadingLayout { get; set; }

        public void Dispose()
        {
        }
    }

    public class ProtectedViewWindow : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

namespace NetOffice.WordApi.Enums
{
    public enum WdProtectionType
    {
        wdNoProtection = -1,
        wdAllowOnlyReading = 3
    }

    public enum WdCollapseDirection
    {
        wdCollapseEnd = 0
    }

    public enum WdFindWrap
    {
        wdFindStop = 0
    }

    public enum WdUnits
    {
        wdStory = 6
    }
}
