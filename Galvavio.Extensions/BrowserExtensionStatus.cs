using System.Collections.Generic;

namespace Galvavio.Extensions
{
    /// <summary>
    /// What a browser profile's Preferences and Extensions folder tell about one extension.
    /// </summary>
    public class BrowserExtensionStatus
    {
        public string Channel { get; set; }
        public string Profile { get; set; }
        public string ExtensionId { get; set; }
        public string? Name { get; set; }
        public string? Version { get; set; }
        public bool Installed { get; set; }
        public bool? Enabled { get; set; }
        public string SourcePath { get; set; }
        public List<int>? DisabledReasons { get; set; }
        public bool IsExternallyUninstalled { get; set; }
    }
}
