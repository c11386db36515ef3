/*
 * Builds an NLog configuration in code and makes it the active one when assigned at the end.
 * Debug-and-above messages go to one file, Error-and-above also to a second file, each through a
 * queued async wrapper. Sentry gets Debug-and-above messages as breadcrumbs and sends
 * Error-and-above as events. Until Initialize runs, none of these targets receive anything.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Targets.Wrappers;
using Sentry;
using System.Runtime.InteropServices;
using DraleDex.Common;

namespace DraleDex.Logging
{
    public static class LoggingService
    {
        public static void Initialize()
        {
            var logConfig = new LoggingConfiguration();

            var fileTarget = new FileTarget("logDebugFile")
            {
                FileName = "LogDebug.txt"
            };
            // The queue holds up to 1000 pending messages; when it is full, messages are discarded
            // rather than blocking the logging caller.
            var fileTargetAsync = new AsyncTargetWrapper(fileTarget, 1000, AsyncTargetWrapperOverflowAction.Discard);
            var file2Target = new FileTarget("logErrorFile")
            {
                FileName = "LogError.txt"
            };
            var fileErrorTargetAsync = new AsyncTargetWrapper(file2Target, 1000, AsyncTargetWrapperOverflowAction.Discard);

            logConfig.AddRule(LogLevel.Debug, LogLevel.Fatal, fileTargetAsync);
            // An Error or Fatal message matches both rules, so it is written to both files.
            logConfig.AddRule(LogLevel.Error, LogLevel.Fatal, fileErrorTargetAsync);

            logConfig.AddSentry(o =>
            {
                // The same flag selects both the Sentry project and the application_name tag
                // below.
                o.Dsn = Flags.IsGalvavio
                    ? "<SENTRY_DSN_VARIANT_B>"
                    : "<SENTRY_DSN_VARIANT_A>";
                o.Layout = "${message}";
                o.BreadcrumbLayout = "${message}";
                o.Environment = "Release";
                o.MinimumBreadcrumbLevel = LogLevel.Debug;
                o.MinimumEventLevel = LogLevel.Error;
                if (Flags.IsGalvavio)
                {
                    o.AddTag("application_name", "GalvaVio");
                }
                else
                {
                    o.AddTag("application_name", "DraleDex");
                }
                o.AddTag("logger", "${logger}");
                o.User.Id = CommonMethods.GetDeviceId()!;
                o.User.IpAddress = "{{auto}}";
                o.AddTag("source", "Installer");
                o.AddTag("os_architecture", RuntimeInformation.OSArchitecture.ToString());
                o.Release = CommonMethods.GetCurrentVersion();
                o.AutoSessionTracking = true;
                o.IsGlobalModeEnabled = true;
                o.IncludeEventDataOnBreadcrumbs = true;
            });

            // The targets and rules above take effect only once this assignment runs.
            LogManager.Configuration = logConfig;
        }
    }
}
