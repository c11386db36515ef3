using System;

namespace DraleDex.Common.Models.InterProductCommunication;

/// <summary>
/// Provides detailed information about the current state of a registered product
/// </summary>
public sealed record ProductStateInfo
{
    /// <summary>
    /// Gets the product type of the registered product
    /// </summary>
    public required ProductType ProductType { get; init; }

    /// <summary>
    /// Gets the installation state of the product
    /// </summary>
    public required ProductInstallationState InstallationState { get; init; }

    /// <summary>
    /// Gets the connection state of the product
    /// </summary>
    public ProductConnectionState ConnectionState { get; init; }

    /// <summary>
    /// Gets the current checking state of the product
    /// </summary>
    public ProductCheckingState CheckingState { get; init; }

    /// <summary>
    /// Gets the instance identifier of the product
    /// </summary>
    public string InstanceId { get; init; }

    /// <summary>
    /// Gets the timestamp of when the state was last changed
    /// </summary>
    public DateTime LastStateChange { get; init; }
}
