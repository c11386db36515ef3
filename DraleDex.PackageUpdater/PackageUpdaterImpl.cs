using DraleDex.Common;
using NLog;
using System;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using static System.WindowsRuntimeSystemExtensions;

namespace DraleDex.PackageUpdater;

public class PackageUpdaterImpl
{
    public delegate void CheckResult(UpdateAvailability availability, string message = "");

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private static readonly PackageManager Pm = new();

    public static async void CheckForUpdate(CheckResult updateCheckResult)
    {
        try
        {
            PackageUpdateAvailabilityResult result = await Pm.FindPackageForUser(string.Empty, Package.Current.Id.FullName).CheckUpdateAvailabilityAsync();
            Logger.Info($"availability : {result.Availability}");
            if (result.ExtendedError != null)
            {
                Logger.Info("error : " + result.ExtendedError.Source);
            }
            updateCheckResult?.Invoke(TransformAvailability(result.Availability));
        }
        catch (Exception e)
        {
            Logger.Warn(e, $"Update check failed: {e.Message}");
            updateCheckResult?.Invoke(UpdateAvailability.Error);
        }
    }

    private static UpdateAvailability TransformAvailability(PackageUpdateAvailability packageUpdateAvailability)
    {
        return packageUpdateAvailability switch
        {
            PackageUpdateAvailability.Error => UpdateAvailability.Error,
            PackageUpdateAvailability.Available => UpdateAvailability.Available,
            PackageUpdateAvailability.Required => UpdateAvailability.Required,
            PackageUpdateAvailability.NoUpdates => UpdateAvailability.UpToDate,
            _ => UpdateAvailability.Unknown
        };
    }
}
