using DraleDex.Analytics;
using Galvavio.Extensions;
using Galvavio.InterProductCommunication;
using Galvavio.InterProductCommunication.Messages;

namespace DraleDex.Tests.Services;

/// <summary>IExtensionManager whose browser status is whatever the test sets.</summary>
public class FakeExtensionManager : IExtensionManager
{
    public List<BrowserExtensionStatus>? EdgeStatus { get; set; }

    public List<BrowserExtensionStatus> GetEdgeExtensionStatus(string extensionId) => EdgeStatus!;
    public List<BrowserExtensionStatus> GetChromeExtensionStatus(string extensionId) => null!;
    public void InstallWordExtension() { }
    public void InstallChromeExtension() { }
    public void InstallEdgeExtension() { }
    public void ForceChromeExtension() { }
    public void ForceEdgeExtension() { }
    public void RemoveChromeExtension() { }
    public void RemoveEdgeExtension() { }
}

/// <summary>ICommandSender that keeps the commands sent.</summary>
public class RecordingCommandSender : ICommandSender
{
    public List<(string ClientId, CommandType Command)> Sent { get; } = [];

    public Task SendCommandAsync(string clientId, CommandType commandType, object parameters)
    {
        Sent.Add((clientId, commandType));
        return Task.CompletedTask;
    }
}
