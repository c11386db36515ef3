using DraleDex.Common.Models;
using DraleDex.CoreChecker;
using DraleDex.CoreChecker.EnvironmentFunctionality;
using DraleDex.Tests.Doubles;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;

namespace DraleDex.Tests.CoreChecker;

/// <summary>
/// The stand-in's check endpoints on a free loopback port, and one AsyncCoreChecker (the program's single engine)
/// pointed at them through its API address setting.
/// </summary>
public sealed class CoreCheckerFixture : IAsyncLifetime
{
    private WebApplication? _standIn;
    private AsyncCoreChecker? _checker;

    public LoginUser LoginUser { get; set; } = new();

    public AsyncCoreChecker Checker => _checker ??= CreateChecker();

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        _standIn = builder.Build();
        _standIn.MapCoreCheck();
        await _standIn.StartAsync();
    }

    private AsyncCoreChecker CreateChecker()
    {
        Environment.SetEnvironmentVariable(AsyncCoreChecker.ApiUrlVariable, _standIn!.Urls.First() + "/");
        var fetchService = new FetchService(new StubHttpClientFactory(new HttpClientHandler()));
        return new AsyncCoreChecker(fetchService, () => LoginUser, enableQb: false);
    }

    public async Task DisposeAsync()
    {
        if (_standIn != null)
        {
            await _standIn.DisposeAsync();
        }
    }
}
