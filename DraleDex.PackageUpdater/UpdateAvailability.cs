namespace DraleDex.PackageUpdater;

public enum UpdateAvailability
{
    UpToDate,
    Available,
    Required,
    Error,
    Unknown,
}
