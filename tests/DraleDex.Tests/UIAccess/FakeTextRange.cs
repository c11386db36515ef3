using System.Reflection;
using Interop.UIAutomationClient;

namespace DraleDex.Tests.UIAccess;

/// <summary>
/// In-memory stand-ins for the UI Automation text interfaces: a text range is [Start, End) of a string,
/// one character is 10 px wide and each range has one bounding rectangle.
/// </summary>
public class FakeTextRange : DispatchProxy
{
    public string Text = "";
    public int Start;
    public int End;

    public static IUIAutomationTextRange Create(string text, int start, int end)
    {
        var range = DispatchProxy.Create<IUIAutomationTextRange, FakeTextRange>();
        var fake = (FakeTextRange)(object)range;
        (fake.Text, fake.Start, fake.End) = (text, start, end);
        return range;
    }

    private static FakeTextRange Of(object range) => (FakeTextRange)range;

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        switch (method!.Name)
        {
            case "Clone":
                return Create(Text, Start, End);
            case "GetText":
                return Text[Start..End];
            case "FindText":
                var index = Text.IndexOf((string)args![0]!, Start, End - Start, StringComparison.Ordinal);
                return index < 0 ? null : Create(Text, index, index + ((string)args[0]!).Length);
            case "MoveEndpointByRange":
                var other = Of(args![1]!);
                var position = (TextPatternRangeEndpoint)args[2]! == TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start ? other.Start : other.End;
                SetEndpoint((TextPatternRangeEndpoint)args[0]!, position);
                return null;
            case "Move":
                var count = Math.Clamp((int)args![1]!, -Start, Text.Length - Start);
                Start += count;
                End = Start;
                return count;
            case "MoveEndpointByUnit":
                var endpoint = (TextPatternRangeEndpoint)args![0]!;
                var current = endpoint == TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start ? Start : End;
                var moved = Math.Clamp(current + (int)args[2]!, 0, Text.Length);
                SetEndpoint(endpoint, moved);
                return moved - current;
            case "GetBoundingRectangles":
                return new double[] { Start * 10, 0, (End - Start) * 10, 20 };
            default:
                throw new NotSupportedException(method.Name);
        }
    }

    private void SetEndpoint(TextPatternRangeEndpoint endpoint, int position)
    {
        if (endpoint == TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start)
        {
            Start = position;
            End = Math.Max(End, position);
        }
        else
        {
            End = position;
            Start = Math.Min(Start, position);
        }
    }
}

/// <summary>
/// A text pattern whose document range is the whole string.
/// </summary>
public class FakeTextPattern : DispatchProxy
{
    public string Text = "";

    public static IUIAutomationTextPattern Create(string text)
    {
        var pattern = DispatchProxy.Create<IUIAutomationTextPattern, FakeTextPattern>();
        ((FakeTextPattern)(object)pattern).Text = text;
        return pattern;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
    {
        "get_DocumentRange" => FakeTextRange.Create(Text, 0, Text.Length),
        _ => throw new NotSupportedException(method.Name)
    };
}

/// <summary>
/// An automation element no test reads from.
/// </summary>
public class FakeElement : DispatchProxy
{
    public static IUIAutomationElement Create() => DispatchProxy.Create<IUIAutomationElement, FakeElement>();

    protected override object? Invoke(MethodInfo? method, object?[]? args) => throw new NotSupportedException(method!.Name);
}
