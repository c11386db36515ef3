/*
 * Observable state of one browser extension row. ProductType, DisplayName and IconPath are set
 * once at creation, while the five generated bool properties raise change notifications as
 * browser, connection, install and processing status change.
 */
using DraleDex.Common.Models.InterProductCommunication;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DraleDex.ViewModels.Common.Models;

public partial class BrowserExtensionViewItem : ObservableObject
{
    public ProductType ProductType { get; init; }

    public string DisplayName { get; init; }

    public string IconPath { get; init; }

    [ObservableProperty]
    private bool _browserInstalled;

    [ObservableProperty]
    private bool _extensionConnected;

    [ObservableProperty]
    private bool _extensionEnabled;

    [ObservableProperty]
    private bool _installExtension;

    [ObservableProperty]
    private bool _isProcessing;
}
