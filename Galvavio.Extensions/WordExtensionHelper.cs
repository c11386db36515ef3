/*
 * Finds which Word installations exist on the machine and writes per-user registry values that ask
 * Office to auto-install a Word add-in for each one. GetInstalledOfficeVersions checks the machine
 * registry for each known Office major version. GetOfficeFriendlyName turns each hit into a record
 * with a display name and a target key path. RegisterWordExtension writes the add-in values under
 * the current user at each of those paths. Errors are caught per entry and overall, so a failing
 * check or write skips that entry instead of stopping the run.
 */
using DraleDex.Analytics;
using System.IO;
using DraleDex.Common.Models;
using Microsoft.Win32;
using NLog;

namespace Galvavio.Extensions;

public class WordExtensionHelper
{
    /// <summary>
    /// Turns a major version into the form used in registry key names, so 16 becomes "16.0".
    /// </summary>
    private string WordVersionKeyToValue(int version)
    {
        return version + ".0";
    }
    public void RegisterWordExtension(string extensionName, string extensionId)
    {
        try
        {
            var verInfos = GetInstalledOfficeVersions(extensionName);

            foreach (var v in verInfos)
            {
                try
                {
                    // Only versions 15 and above get a path, so older installs that were found are
                    // skipped here.
                    if (v.RegistryPath == null) continue;

                    // The path built for the machine hive is used under the current-user hive, and
                    // CreateSubKey opens the key if it exists or creates it along with any missing
                    // parents.
                    using (var key = Registry.CurrentUser.CreateSubKey(v.RegistryPath))
                    {
                        if (key is null) continue;

                        // Both values are stored as strings, and AssetIds holds the given
                        // extensionId unchanged.
                        key.SetValue("AssetIds", extensionId);
                        key.SetValue("HasPrivacyLink", "1");

                        using (var verify = Registry.CurrentUser.OpenSubKey(v.RegistryPath))
                        {
                            if (verify != null)
                            {
                                string actualValue = verify.GetValue("AssetIds") as string ?? string.Empty;
                                string actualPrivacyValue = verify.GetValue("HasPrivacyLink") as string ?? string.Empty;
                            }
                        }
                    }
                }
                catch (Exception)
                {


                }
            }
        }
        catch (Exception)
        {

        }
    }

    private OfficeVersionInfo GetOfficeFriendlyName(int version, string extensionName, bool is32Bit = false)
    {
        string bitSuffix = is32Bit ? " (32-bit)" : " (64-bit)";
        var versionMappingValue = WordVersionKeyToValue(version);

        // The 32-bit record points into the Wow6432Node branch.
        var officePath = is32Bit ? $@"SOFTWARE\Wow6432Node\Microsoft\Office" : $@"SOFTWARE\Microsoft\Office";

        // For example, version 16, 32-bit, with name "A" gives
        // SOFTWARE\Wow6432Node\Microsoft\Office\16.0\WEF\AutoInstallAddins\Word\A, while any
        // version below 15 gives null.
        var fullWordKeytPath = version >= 15 ? $@"{officePath}\{versionMappingValue}\WEF\AutoInstallAddins\Word\{extensionName}" : null;

        return new OfficeVersionInfo
        {
            FriendlyName = version switch
            {
                7 => $"Office 97{bitSuffix}",
                8 => $"Office 98{bitSuffix}",
                9 => $"Office 2000{bitSuffix}",
                10 => $"Office XP{bitSuffix}",
                11 => $"Office 2003{bitSuffix}",
                12 => $"Office 2007{bitSuffix}",
                14 => $"Office 2010{bitSuffix}",
                15 => $"Office 2013{bitSuffix}",
                16 => $"Office 2016/2019/2021/2024/365{bitSuffix}",
                _ => $"Office {version}{bitSuffix}"
            },
            RegistryPath = fullWordKeytPath,
            Is32Bit = is32Bit
        };
    }

    public List<OfficeVersionInfo> GetInstalledOfficeVersions(string extensionName)
    {
        var verFriendlyNames = new List<OfficeVersionInfo>();
        // Versions are checked newest first, so the result is ordered by descending version, and
        // 13 is not checked at all.
        int[] versions = { 16, 15, 14, 12, 11, 10, 9, 8, 7 };
        foreach (var version in versions)
        {
            // A failure for one version skips only that version's remaining checks, and the loop
            // goes on to the next one.
            try
            {
                string mappedVersion = WordVersionKeyToValue(version);
                // A version counts as installed in a view only when its Word InstallRoot key has a
                // Path value naming a directory that exists. A machine with both views can
                // therefore give two records for one version, with the 64-bit record first.
                string officeKey = $@"SOFTWARE\Microsoft\Office\{mappedVersion}\Word\InstallRoot";
                string officeKeyWow64 = $@"SOFTWARE\Wow6432Node\Microsoft\Office\{mappedVersion}\Word\InstallRoot";

                // 64-bit Office-Versionen aus HKEY_LOCAL_MACHINE lesen
                using (var key = Registry.LocalMachine.OpenSubKey(officeKey, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    if (key != null)
                    {
                        var installPath = key.GetValue("Path") as string;
                        if (!string.IsNullOrEmpty(installPath) && Directory.Exists(installPath))
                        {
                            verFriendlyNames.Add(GetOfficeFriendlyName(version, extensionName));
                        }
                    }

                }
                using (var key = Registry.LocalMachine.OpenSubKey(officeKeyWow64, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    if (key != null)
                    {
                        var installPath = key.GetValue("Path") as string;
                        if (!string.IsNullOrEmpty(installPath) && Directory.Exists(installPath))
                        {
                            verFriendlyNames.Add(GetOfficeFriendlyName(version, extensionName, true));
                        }
                    }

                }


            }
            catch (Exception)
            {

            }
        }
        // The list is empty when no Word install is found.
        return verFriendlyNames;
    }




}
