namespace DraleDex.Common.Models;

/// <summary>
/// Contains information about office versions
/// </summary>
// ReSharper disable once ClassNeverInstantiated.Global
public class OfficeVersionInfo
{
    /// <summary>
    /// The friendly name of the office version
    /// </summary>
    public string FriendlyName { get; set; }

    /// <summary>
    /// The registry path of the office version
    /// </summary>
    public string RegistryPath { get; set; }

    /// <summary>
    /// True if the version is 32-bit; False otherwise
    /// </summary>
    public bool Is32Bit { get; set; }
}
