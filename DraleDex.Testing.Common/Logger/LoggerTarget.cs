/*
 * NLog target that renders each log event through its layout and writes the text to an xUnit test
 * output helper.
 */
using NLog;
using NLog.Targets;
using Xunit.Abstractions;

namespace DraleDex.Testing.Common.Logger;

internal class LoggerTarget : TargetWithLayout
{
    private readonly ITestOutputHelper _output;

    public LoggerTarget(ITestOutputHelper output)
    {
        _output = output;
    }

    protected override void Write(LogEventInfo? logEvent)
    {
        // Layout is dereferenced without a check, so it must be set before any event is logged.
        _output.WriteLine(Layout!.Render(logEvent));
    }
}
