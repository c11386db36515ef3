/*
 * Gives scripts console-style logging methods. Each method joins its arguments with single spaces,
 * adds the method name to the front and writes the result to the JSConsoleLog logger.
 */
using Microsoft.ClearScript;
using NLog;

namespace DraleDex.CoreChecker.EnvironmentFunctionality;

public static class ConsoleHandler
{
    private static readonly Logger Logger = LogManager.GetLogger("JSConsoleLog");

    /// <summary>
    /// log writes at Trace level, which is lower than the other three methods.
    /// </summary>
    public static void log(params object[] args)
    {
        Logger.Trace("console.log: " + string.Join(" ", args));
    }

    public static void error(params object[] args)
    {
        Logger.Error("console.error: " + string.Join(" ", args));
    }

    public static void warn(params object[] args)
    {
        Logger.Warn("console.warn: " + string.Join(" ", args));
    }

    public static void info(params object[] args)
    {
        Logger.Info("console.info: " + string.Join(" ", args));
    }
}
