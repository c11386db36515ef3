/*
 * Describes one application the checker can work in: its process name, display name and icon path,
 * the related processes and an optional launch URI. It also carries flags for whether checking is
 * enabled, whether the application is limited to insider builds and whether it is installed.
 */
using System.Collections.Generic;

namespace DraleDex.Common.Models;

/// <summary>
/// Name, IconPath, DisplayName and SupportedProcesses have no defaults and stay null until
/// assigned, while LaunchUri is declared nullable.
/// </summary>
public class SupportedApplication
{
    /// <summary>
    /// Name of the process.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Path to the icon in the application folder.
    /// </summary>
    public string IconPath { get; set; }

    /// <summary>
    /// Determines whether text checking should be possible.
    /// </summary>
    public bool CheckingEnabled { get; set; }

    /// <summary>
    /// Determines if the Applications are only available in the insider version.
    /// </summary>
    public bool InsiderOnly { get; set; }

    /// <summary>
    /// Determines if a LaunchUri is available and is used for the detection.
    /// </summary>
    public string? LaunchUri { get; set; }

    /// <summary>
    /// All related processes like sub process.
    /// </summary>
    public List<Constants.SupportedProcess> SupportedProcesses { get; set; }

    /// <summary>
    ///  The visible name of the Application in the settings
    /// </summary>
    public string DisplayName { get; set; }

    /// <summary>
    /// Determines whether the Application is installed on the system. (Does the IconPath exist)
    /// </summary>
    public bool IsInstalled { get; set; }
}
