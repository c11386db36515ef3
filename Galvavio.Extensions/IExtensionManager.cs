namespace Galvavio.Extensions;

using DraleDex.Common.Models;
using System.Collections.Generic;

/// <summary>
/// Defines the contract for managing browser and Office extensions.
/// </summary>
public interface IExtensionManager
{
    /// <summary>
    /// Installs the Word extension.
    /// </summary>
    void InstallWordExtension();

    /// <summary>
    /// Installs the Chrome extension.
    /// </summary>
    void InstallChromeExtension();

    /// <summary>
    /// Installs the Microsoft Edge extension.
    /// </summary>
    void InstallEdgeExtension();

    /// <summary>
    /// Forces the installation of the Chrome extension.
    /// </summary>
    void ForceChromeExtension();

    /// <summary>
    /// Forces the installation of the Microsoft Edge extension.
    /// </summary>
    void ForceEdgeExtension();

    /// <summary>
    /// Removes the Chrome extension.
    /// </summary>
    void RemoveChromeExtension();

    /// <summary>
    /// Removes the Microsoft Edge extension.
    /// </summary>
    void RemoveEdgeExtension();

    /// <summary>
    /// Retrieves the Chrome extension install status.
    /// </summary>
    /// <param name="extensionId">The Chrome extension ID.</param>
    /// <returns>The status entries evaluated by the implementation.</returns>
    List<BrowserExtensionStatus> GetChromeExtensionStatus(string extensionId);

    /// <summary>
    /// Retrieves the Microsoft Edge extension install status.
    /// </summary>
    /// <returns>The status entries evaluated by the implementation.</returns>
    /// <param name="extensionId">The Microsoft Edge extension ID.</param>
    List<BrowserExtensionStatus> GetEdgeExtensionStatus(string extensionId);

}
