using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using DraleDex.Analytics;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Models;
using Microsoft.Win32;
using NLog;

namespace Galvavio.Extensions
{
    public class WebExtensionHelper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IAnalytics _analytics;

        public WebExtensionHelper(IAnalytics analytics)
        {
            _analytics = analytics;
        }

        public void SetChromeExtensionPolicy(string extensionId)
        {
            if (string.IsNullOrWhiteSpace(extensionId))
                return;

            try
            {
                string policyKeyPath = @"Software\Policies\Google\Chrome\ExtensionSettings\" + extensionId;
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
                {
                    using (var key = hklm.CreateSubKey(policyKeyPath, writable: true)
                           ?? throw new InvalidOperationException("Could not open or create policy key."))
                    {
                        key.SetValue("installation_mode", "force_installed", RegistryValueKind.String);
                        key.SetValue("update_url", "https://clients2.google.com/service/update2/crx",
                            RegistryValueKind.String);

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to set Chrome extension policy for " + extensionId);
            }
        }

        public void SetEdgeExtensionPolicy(string extensionId)
        {
            if (string.IsNullOrWhiteSpace(extensionId))
                return;
            try
            {
                string policyKeyPath = @"Software\Policies\Microsoft\Edge\ExtensionSettings\" + extensionId;
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
                {
                    using (var key = hklm.CreateSubKey(policyKeyPath, writable: true)
                           ?? throw new InvalidOperationException("Could not open or create policy key."))
                    {
                        key.SetValue("installation_mode", "force_installed", RegistryValueKind.String);
                        key.SetValue("update_url", "https://edge.microsoft.com/extensionwebstorebase/v1/crx",
                            RegistryValueKind.String);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to set Edge extension policy for " + extensionId);
            }
        }

        public void BlockChromeExtensionPolicy(string extensionId)
        {
            if (string.IsNullOrWhiteSpace(extensionId))
                return;
            try
            {
                string policyKeyPath = @"Software\Policies\Google\Chrome\ExtensionSettings\" + extensionId;
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
                {
                    using (var key = hklm.CreateSubKey(policyKeyPath, writable: true)
                           ?? throw new InvalidOperationException("Could not open or create policy key."))
                    {
                        key.SetValue("installation_mode", "blocked", RegistryValueKind.String);
                        key.SetValue("blocked_install_message", "This extension is managed by the desktop app");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to remove Chrome extension policy for " + extensionId);
            }
        }

        public void BlockEdgeExtensionPolicy(string extensionId)
        {
            if (string.IsNullOrWhiteSpace(extensionId))
                return;
            try
            {
                string policyKeyPath = @"Software\Policies\Microsoft\Edge\ExtensionSettings\" + extensionId;
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
                {
                    using (var key = hklm.CreateSubKey(policyKeyPath, writable: true)
                           ?? throw new InvalidOperationException("Could not open or create policy key."))
                    {
                        key.SetValue("installation_mode", "blocked", RegistryValueKind.String);
                        key.SetValue("blocked_install_message", "This extension is managed by the desktop app");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to remove Edge extension policy for " + extensionId);
            }
        }

        public void RemoveChromeExtensionPolicy(string extensionId)
        {
            if (string.IsNullOrWhiteSpace(extensionId))
                return;
            try
            {
                string policyKeyPath = @"Software\Policies\Google\Chrome\ExtensionSettings\" + extensionId;
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
                {
                    using (var key = hklm.OpenSubKey(policyKeyPath, writable: true))
                    {
                        if (key != null)
                            hklm.DeleteSubKeyTree(policyKeyPath);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to remove Chrome extension policy for " + extensionId);
            }
        }

        public void RemoveEdgeExtensionPolicy(string extensionId)
        {
            if (string.IsNullOrWhiteSpace(extensionId))
                return;
            try
            {
                string policyKeyPath = @"Software\Policies\Microsoft\Edge\ExtensionSettings\" + extensionId;
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
                {
                    using (var key = hklm.OpenSubKey(policyKeyPath, writable: true))
                    {
                        if (key != null)
                            hklm.DeleteSubKeyTree(policyKeyPath);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to remove Edge extension policy for " + extensionId);
            }
        }

        [Obsolete("Deprecated; use GetBrowserExtensionDataById for detailed status instead.")]
        public bool CheckChromeBlacklist(string extensionId)
        {
            _analytics.TrackAction(
                "extension_bundling_interaction",
                "started_blacklist_check",
                "lifecycle",
                "system",
                BrowserName.Chrome.ToString()
            );
            try
            {
                string[] pathParts = new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Google",
                    "Chrome",
                    "User Data",
                    "Default"
                };
                if (File.ReadAllText(Path.Combine(Path.Combine(pathParts), "Preferences")).Contains(extensionId))
                {
                    _analytics.TrackAction(
                        "extension_bundling_interaction",
                        "completed_blacklist_check_true",
                        "lifecycle",
                        "system",
                        BrowserName.Chrome.ToString()
                    );
                    return true;
                }

                _analytics.TrackAction(
                    "extension_bundling_interaction",
                    "completed_blacklist_check_false",
                    "lifecycle",
                    "system",
                    BrowserName.Chrome.ToString()
                );
                return false;
            }
            catch (Exception)
            {
                _analytics.TrackAction(
                    "extension_bundling_interaction",
                    "failed_blacklist_check",
                    "lifecycle",
                    "system",
                    BrowserName.Chrome.ToString()
                );
                return false;
            }
        }

        public void RegisterChromeExtension(string extensionId)
        {
            _analytics.TrackAction(
                "extension_bundling_interaction",
                "started_registration",
                "lifecycle",
                "system",
                BrowserName.Chrome.ToString()
            );
            if (string.IsNullOrWhiteSpace(extensionId))
            {
                _analytics.TrackAction(
                    "extension_bundling_interaction",
                    "failed_registration",
                    "lifecycle",
                    "system",
                    BrowserName.Chrome.ToString()
                );
                return;
            }

            _analytics.TrackAction(
                "extension_bundling_interaction",
                "started_registry_update",
                "lifecycle",
                "system",
                BrowserName.Chrome.ToString()
            );
            string[] registryPaths = new[]
            {
                @"Software\Google\Chrome\Extensions\{0}",
                @"Software\Wow6432Node\Google\Chrome\Extensions\{0}"
            };
            foreach (string registryPathFormat in registryPaths)
            {
                string registryPath = string.Format(registryPathFormat, extensionId);
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryPath))
                    {
                        if (key != null)
                        {
                            _analytics.TrackAction(
                                "extension_bundling_interaction",
                                "created_registry_key",
                                "lifecycle",
                                "system",
                                BrowserName.Chrome.ToString()
                            );
                            key.SetValue(
                                "update_url",
                                "https://clients2.google.com/service/update2/crx",
                                RegistryValueKind.String
                            );
                            _analytics.TrackAction(
                                "extension_bundling_interaction",
                                "completed_registration",
                                "lifecycle",
                                "system",
                                BrowserName.Chrome.ToString()
                            );
                        }
                        else
                        {
                            _analytics.TrackAction(
                                "extension_bundling_interaction",
                                "failed_registry_key_creation",
                                "lifecycle",
                                "system",
                                BrowserName.Chrome.ToString()
                            );
                        }
                    }
                }
                catch (Exception)
                {
                    _analytics.TrackAction(
                        "extension_bundling_interaction",
                        "failed_registration",
                        "lifecycle",
                        "system",
                        BrowserName.Chrome.ToString()
                    );
                }
            }
        }

        public void RegisterEdgeExtension(string extensionId)
        {
            _analytics.TrackAction(
                "extension_bundling_interaction",
                "started_registration",
                "lifecycle",
                "system",
                BrowserName.Edge.ToString()
            );
            if (string.IsNullOrWhiteSpace(extensionId))
            {
                _analytics.TrackAction(
                    "extension_bundling_interaction",
                    "failed_registration",
                    "lifecycle",
                    "system",
                    BrowserName.Edge.ToString()
                );
                return;
            }

            _analytics.TrackAction(
                "extension_bundling_interaction",
                "started_registry_update",
                "lifecycle",
                "system",
                BrowserName.Edge.ToString()
            );
            string[] registryPaths = new[]
            {
                @"Software\Microsoft\Edge\Extensions\{0}",
                @"Software\Wow6432Node\Microsoft\Edge\Extensions\{0}"
            };
            foreach (string registryPathFormat in registryPaths)
            {
                string registryPath = string.Format(registryPathFormat, extensionId);
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryPath))
                    {
                        if (key != null)
                        {
                            _analytics.TrackAction(
                                "extension_bundling_interaction",
                                "created_registry_key",
                                "lifecycle",
                                "system",
                                BrowserName.Edge.ToString()
                            );
                            key.SetValue(
                                "update_url",
                                "https://edge.microsoft.com/extensionwebstorebase/v1/crx",
                                RegistryValueKind.String
                            );
                            _analytics.TrackAction(
                                "extension_bundling_interaction",
                                "completed_registration",
                                "lifecycle",
                                "system",
                                BrowserName.Edge.ToString()
                            );
                        }
                        else
                        {
                            _analytics.TrackAction(
                                "extension_bundling_interaction",
                                "failed_registry_key_creation",
                                "lifecycle",
                                "system",
                                BrowserName.Edge.ToString()
                            );
                        }
                    }
                }
                catch (Exception)
                {
                    _analytics.TrackAction(
                        "extension_bundling_interaction",
                        "failed_registration",
                        "lifecycle",
                        "system",
                        BrowserName.Edge.ToString()
                    );
                }
            }
        }

        public List<BrowserExtensionStatus> GetBrowserExtensionDataById(string extensionId, BrowserName browser)
        {
            if (string.IsNullOrWhiteSpace(extensionId))
                return null;

            var results = new List<BrowserExtensionStatus>();

            IEnumerable<(string Channel, string Root)> roots =
                (browser switch
                {
                    BrowserName.Chrome => GetChromeUserDataRoots(),
                    BrowserName.Edge => GetEdgeUserDataRoots(),
                    _ => Array.Empty<(string, string)>()
                });

            foreach (var (channel, userDataRoot) in roots)
            {
                if (!Directory.Exists(userDataRoot))
                    continue;

                foreach (var profileDir in EnumerateProfiles(userDataRoot))
                {
                    string profileName = Path.GetFileName(profileDir);
                    if (!profileName.Equals("Default", StringComparison.OrdinalIgnoreCase))
                        continue;

                    string prefsPath = Path.Combine(profileDir, "Preferences");
                    string extFolder = Path.Combine(profileDir, "Extensions", extensionId);

                    bool installed = Directory.Exists(extFolder);

                    JsonElement? settings = null;
                    JsonElement? manifestRoot = null;
                    bool? enabled = null;
                    bool externalUninstall = false;
                    List<int>? disableReasons = null;

                    try
                    {
                        if (File.Exists(prefsPath))
                        {
                            using var fs = new FileStream(prefsPath, FileMode.Open, FileAccess.Read,
                                FileShare.ReadWrite);
                            using JsonDocument root = JsonDocument.Parse(fs, new JsonDocumentOptions
                            {
                                AllowTrailingCommas = true
                            });
                            JsonElement top = root.RootElement;

                            if (top.TryGetProperty("extensions", out var extensionsProp) &&
                                extensionsProp.ValueKind == JsonValueKind.Object)
                            {
                                if (extensionsProp.TryGetProperty("external_uninstalls", out var ext) &&
                                    ext.ValueKind == JsonValueKind.Array)
                                {
                                    foreach (var item in ext.EnumerateArray())
                                    {
                                        if (item.ValueKind == JsonValueKind.String &&
                                            string.Equals(item.GetString(), extensionId,
                                                StringComparison.OrdinalIgnoreCase))
                                        {
                                            externalUninstall = true;
                                            break;
                                        }
                                    }
                                }

                                if (extensionsProp.TryGetProperty("settings", out var settingsProp) &&
                                    settingsProp.ValueKind == JsonValueKind.Object)
                                {
                                    if (settingsProp.TryGetProperty(extensionId, out var itemSettings))
                                    {
                                        settings = itemSettings;
                                        if (itemSettings.TryGetProperty("state", out var stateProp) &&
                                            stateProp.ValueKind == JsonValueKind.Number)
                                        {
                                            try { enabled = stateProp.GetInt32() == 1; }
                                            catch { enabled = null; }
                                        }
                                        else if (itemSettings.TryGetProperty("enabled", out var enabledProp))
                                        {
                                            if (enabledProp.ValueKind == JsonValueKind.True ||
                                                enabledProp.ValueKind == JsonValueKind.False)
                                            {
                                                enabled = enabledProp.GetBoolean();
                                            }
                                        }

                                        if (itemSettings.TryGetProperty("manifest", out var manifestProp) &&
                                            manifestProp.ValueKind == JsonValueKind.Object)
                                        {
                                            manifestRoot = manifestProp.Clone();
                                        }

                                        if (itemSettings.TryGetProperty("disable_reasons", out var reasons))
                                        {
                                            try
                                            {
                                                if (reasons.ValueKind == JsonValueKind.Array)
                                                    disableReasons = reasons.EnumerateArray()
                                                        .Where(item => item.ValueKind == JsonValueKind.Number)
                                                        .Select(item => item.GetInt32())
                                                        .ToList();
                                                else if (reasons.ValueKind == JsonValueKind.Number)
                                                    disableReasons = new List<int> { reasons.GetInt32() };
                                            }
                                            catch{}
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        return null;
                    }

                    string? namePref = TryGetString(manifestRoot, "name");
                    string? versionPref = TryGetString(manifestRoot, "version");
                    string? sourcePath = null;

                    if ((namePref == null || versionPref == null) && installed)
                    {
                        var manifestFile = TryGetLatestManifestPath(extFolder);
                        if (manifestFile.Path != null)
                        {
                            
                            sourcePath = manifestFile.Path;
                            try
                            {
                                using var fs2 = new FileStream(manifestFile.Path, FileMode.Open, FileAccess.Read,
                                    FileShare.ReadWrite);
                                using JsonDocument manifest =
                                    JsonDocument.Parse(fs2, new JsonDocumentOptions { AllowTrailingCommas = true });
                                var root = manifest.RootElement;
                                versionPref ??= TryGetString(root, "version");
                                namePref ??= TryResolveManifestName(root, Path.GetDirectoryName(manifestFile.Path));
                            }
                            catch
                            {
                            }
                        }
                    }


                    if (settings != null || installed || externalUninstall)
                    {
                        results.Add(new BrowserExtensionStatus
                        {
                            Channel = channel,
                            Profile = profileName,
                            ExtensionId = extensionId,
                            Name = namePref,
                            Version = versionPref,
                            Installed = installed || settings != null,
                            Enabled = enabled,
                            SourcePath = sourcePath ?? prefsPath,
                            DisabledReasons = disableReasons,
                            IsExternallyUninstalled = externalUninstall
                        });
                    }
                }
            }

            return results;
        }

        private static IEnumerable<(string Channel, string Root)> GetChromeUserDataRoots()
        {
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            (string Channel, string Root)[] roots =
            [
                ("Stable", Path.Combine(localAppData, "Google", "Chrome", "User Data"))
            ];
            foreach (var r in roots)
                yield return r;
        }

        private static IEnumerable<(string Channel, string Root)> GetEdgeUserDataRoots()
        {
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            (string Channel, string Root)[] roots =
            [
                ("Stable", Path.Combine(localAppData, "Microsoft", "Edge", "User Data"))
            ];
            foreach (var r in roots)
                yield return r;
        }

        private static IEnumerable<string> EnumerateProfiles(string userDataRoot)
        {
            try
            {
                return Directory.EnumerateDirectories(userDataRoot)
                    .Where(d => File.Exists(Path.Combine(d, "Preferences")));
            }
            catch
            {
                return Array.Empty<string>();
            }
        }

        private static string? TryGetString(JsonElement? obj, string propertyName)
        {
            if (obj is not { ValueKind: JsonValueKind.Object })
                return null;
            if (obj.Value.TryGetProperty(propertyName, out var v) && v.ValueKind == JsonValueKind.String)
                return v.GetString();
            return null;
        }

        private static (string? Name, string? Path) TryGetLatestManifestPath(string extFolder)
        {
            try
            {
                var versionDirs = Directory.EnumerateDirectories(extFolder)
                    .Select(d =>
                    {
                        string name = Path.GetFileName(d);
                        var parts = name.Split('_', 2);
                        Version? ver = Version.TryParse(parts[0], out var v) ? v : null;
                        int build = 0;
                        if (parts.Length > 1 && int.TryParse(parts[1], out var bPart))
                            build = bPart;
                        return new { Dir = d, Name = name, ParsedVersion = ver, BuildVariant = build };
                    })
                    .OrderByDescending(v => v.ParsedVersion ?? new Version())
                    .ThenByDescending(v => v.BuildVariant)
                    .ThenByDescending(v => v.Name, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                foreach (var ve in versionDirs)
                {
                    string manifest = Path.Combine(ve.Dir, "manifest.json");
                    if (File.Exists(manifest))
                        return (ve.Name, manifest);
                }
            }
            catch{}

            return (null, null);
        }

        private static string? TryResolveManifestName(JsonElement manifestRoot, string versionFolder)
        {
            string? nameProp = TryGetString(manifestRoot, "name");
            if (string.IsNullOrWhiteSpace(nameProp))
                return null;

            if (nameProp.StartsWith("__MSG_", StringComparison.OrdinalIgnoreCase) &&
                nameProp.EndsWith("__", StringComparison.Ordinal))
            {
                string? defaultLocale = TryGetString(manifestRoot, "default_locale") ?? "en";
                string key = nameProp.Substring(6, nameProp.Length - 8);
                string messagesPath = Path.Combine(versionFolder, "_locales", defaultLocale, "messages.json");
                if (!File.Exists(messagesPath))
                {
                    string localesDir = Path.Combine(versionFolder, "_locales");
                    if (Directory.Exists(localesDir))
                    {
                        messagesPath = Directory.EnumerateDirectories(localesDir)
                            .Select(d => Path.Combine(d, "messages.json"))
                            .FirstOrDefault(File.Exists) ?? messagesPath;
                    }
                }

                try
                {
                    if (File.Exists(messagesPath))
                    {
                        using var fs = new FileStream(messagesPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        using JsonDocument msgDoc = JsonDocument.Parse(fs);
                        var root = msgDoc.RootElement;
                        foreach (var prop in root.EnumerateObject())
                        {
                            if (prop.Name.Equals(key, StringComparison.OrdinalIgnoreCase))
                            {
                                if (prop.Value.TryGetProperty("message", out var msgProp) &&
                                    msgProp.ValueKind == JsonValueKind.String)
                                {
                                    return msgProp.GetString();
                                }
                            }
                        }
                    }
                }
                catch{}
            }

            return nameProp;
        }
    }
}
