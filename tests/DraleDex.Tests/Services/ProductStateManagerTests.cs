using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Models.InterProductCommunication;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.Tests.Doubles;
using Galvavio.Extensions;
using Galvavio.ProductStateManager;
using DraleDex.ViewModels.Common.ViewModels;

namespace DraleDex.Tests.Services;

public class ProductStateManagerTests
{
    [Fact]
    public async Task EdgeState_FollowsDetection_StickyStates_Connection_PendingUninstall_AndBlacklist()
    {
        var settings = new TestAppSettings();
        var events = new EventAggregatorImpl();
        var extensions = new FakeExtensionManager();
        var commands = new RecordingCommandSender();
        using var manager = new ProductStateManager(settings, new NoAnalytics(), events, extensions, new QbSpecificConstants(), commands) { IsAppInRegistery = _ => false };
        ProductInstallationState Edge() => manager.GetProductState(ProductType.EdgeExtension).InstallationState;
        void Connection(ProductConnectionState state) =>
            events.PublishAndRetain(new ConnectedProductChangedEvent { InstanceId = "edge-1", Product = ProductType.EdgeExtension, State = state });

        extensions.EdgeStatus = null;
        await manager.RefreshInstallationStatesAsync();
        Assert.Equal(ProductInstallationState.Unknown, Edge());

        extensions.EdgeStatus = [new BrowserExtensionStatus { Installed = true, DisabledReasons = [1] }];
        await manager.RefreshInstallationStatesAsync();
        Assert.Equal(ProductInstallationState.Disabled, Edge());
        Assert.Equal(ProductInstallationState.Disabled, settings.ProductInstallationStates[ProductType.EdgeExtension]);

        extensions.EdgeStatus = [];
        await manager.RefreshInstallationStatesAsync();
        Assert.Equal(ProductInstallationState.Disabled, Edge()); // not found in the profile doesn't override a sticky state

        Connection(ProductConnectionState.Connected);
        Assert.Equal(ProductInstallationState.Installed, Edge());
        Assert.True(manager.IsProductConnected(ProductType.EdgeExtension));
        await manager.SetCheckingStateAsync(ProductType.EdgeExtension, false);
        Assert.Equal([("edge-1", Galvavio.InterProductCommunication.Messages.CommandType.SetCheckingState)], commands.Sent);

        events.Publish(new ClientUninstallingEvent { ClientId = "edge-1", Product = ProductType.EdgeExtension });
        Connection(ProductConnectionState.Connected);
        Assert.Equal(ProductInstallationState.Installed, Edge());
        Connection(ProductConnectionState.Disconnected);
        Assert.Equal(ProductInstallationState.NotInstalled, Edge());
        Assert.Equal(ProductInstallationState.NotInstalled, events.GetLastEvent<ProductStateChangedEvent>()!.StateInfo.InstallationState);

        extensions.EdgeStatus = [new BrowserExtensionStatus { Installed = true, IsExternallyUninstalled = true }];
        await manager.RefreshInstallationStatesAsync();
        Assert.Equal(ProductInstallationState.Blacklisted, Edge());
    }

    [Fact]
    public void ExtensionRows_ListOnlyBrowserProducts_WhenTheDesktopConnectionChanges()
    {
        var events = new EventAggregatorImpl();
        var extensions = new FakeExtensionManager();
        using var manager = new ProductStateManager(new TestAppSettings(), new NoAnalytics(), events, extensions, new QbSpecificConstants(), new RecordingCommandSender()) { IsAppInRegistery = _ => false };
        using var rows = new BrowserExtensionItemsViewModel(new NoAnalytics(), extensions, new QbSpecificConstants(), (_, _, _) => { }, events, new TestAppSettings(), manager);

        foreach (var state in new[] { ProductConnectionState.Connected, ProductConnectionState.Disconnected })
            events.PublishAndRetain(new ConnectedProductChangedEvent { InstanceId = "desktop-1", Product = ProductType.MicrosoftStore, State = state });

        Assert.DoesNotContain(rows.BrowserExtensions, x => x.ProductType == ProductType.MicrosoftStore);
    }
}
