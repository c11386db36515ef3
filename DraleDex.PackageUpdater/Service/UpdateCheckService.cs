using DraleDex.Common;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DraleDex.PackageUpdater.Service;

public class UpdateCheckService
{
    private readonly UpToDateEvent _upToDateCallback;
    private readonly PeriodicTimer _timer = new(TimeSpan.FromHours(1));

    public UpdateCheckService(UpToDateEvent upToDateCallback)
    {
        _upToDateCallback = upToDateCallback;
    }

    private void HandleResult(UpdateAvailability availability, string message)
    {
        if (availability == UpdateAvailability.Available)
        {
            _upToDateCallback.Invoke(false);
        }
        else
        {
            _upToDateCallback.Invoke(true);
        }
    }

    public async void Start()
    {
        while (await _timer.WaitForNextTickAsync())
        {
            await DoUpdateCheck();
        }
    }

    private Task DoUpdateCheck()
    {
        PackageUpdaterImpl.CheckForUpdate(HandleResult);
        return Task.CompletedTask;
    }
}
