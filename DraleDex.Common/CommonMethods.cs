/*
 * Static helpers shared across the DraleDex client for flat arrays, screen rectangles, language
 * and dialect lists, device and installed-app detection, restarting via a URL protocol, opening
 * links and reshaping text into paragraphs. Several methods read the static lists imported from
 * Constants (languages, dialects, supported applications), and the two dialect and language
 * getters write localized names back into those shared objects. ConvertToRectangles depends on
 * Split to cut coordinate arrays into groups of four. ProcessParagraphs and StitchParagraphs form
 * a pair: the first splits text into Paragraph objects, and after ProcessedText is filled in
 * elsewhere the second joins them back.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using DraleDex.Common.Extensions;
using DraleDex.Common.Models;
using DraleDex.Common.Models.Controller;
using DraleDex.Common.Models.InterProductCommunication;
using DraleDex.LanguageResource;
using Microsoft.Win32;
using NLog;
using static DraleDex.Common.Constants;

namespace DraleDex.Common;

public static partial class CommonMethods
{
    /// <summary>
    /// Yields Length / size full chunks and drops any trailing remainder, so 10 items with size 4
    /// give two chunks and the last two items are ignored. A size of zero throws
    /// DivideByZeroException. Each chunk is a deferred Skip/Take over the whole array.
    /// </summary>
    public static IEnumerable<IEnumerable<T>> Split<T>(this T[] arr, int size)
    {
        for (var i = 0; i < arr.Length / size; i++) yield return arr.Skip(i * size).Take(size);
    }

    public static bool EqualTo(this string strA, string strB)
    {
        return string.Equals(strA, strB, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reads the array as left, top, width, height quads and passes each rectangle through
    /// ScreenHelper.ScaleForDpi. Convert.ToInt32 rounds half to even, so 2.5 becomes 2.
    /// </summary>
    public static List<Rectangle> ConvertToRectangles(double[] boundingRec)
    {
        var rectList = new List<Rectangle>();
        var splitted = from position in boundingRec.Split(4).Select(pos => pos.ToList())
            let width = Convert.ToInt32(position[2])
            let height = Convert.ToInt32(position[3])
            let top = Convert.ToInt32(position[1])
            let left = Convert.ToInt32(position[0])
            select ScreenHelper.ScaleForDpi(new Rectangle(left, top, width, height));

        rectList.AddRange(splitted);

        return rectList;
    }

    /// <summary>
    /// Takes left, top and width from each quad but ignores the fourth value and computes the
    /// height from the font size instead.
    /// </summary>
    public static List<Rectangle> ConvertToRectangles(double[] boundingRec,
        double fontSize)
    {
        var rectList = new List<Rectangle>();
        var splitted = boundingRec.Split(4);

        foreach (var pos in splitted)
        {
            var position = pos.ToList();
            var widthDip = Convert.ToInt32(position[2]);
            // For fontSize 12: 1.368 * 12 + 5.848 = 22.264, ceiling 23.
            var heightDip = Convert.ToInt32(Math.Ceiling(1.368 * fontSize + 5.848));
            // Scales that height by the overlay's vertical DPI over 96. At 144 DPI, 23 * 1.5 =
            // 34.5, ceiling 35. The rectangle as a whole is then scaled again by ScaleForDpi.
            heightDip = Convert.ToInt32(Math.Ceiling(heightDip * (ScreenHelper.OverlayPixelsPerInchY / 96.0)));
            var leftDip = Convert.ToInt32(position[0]);
            var topDip = Convert.ToInt32(position[1]);
            var rectDip = new Rectangle(leftDip, topDip, widthDip, heightDip);
            var rectPx = ScreenHelper.ScaleForDpi(rectDip);
            rectList.Add(rectPx);
        }

        return rectList;
    }

    /// <summary>
    /// Math.Round rounds half to even (2.5 gives 2). NaN, infinities and values outside the int
    /// range fail the parse, and the method then returns 0.
    /// </summary>
    public static int ToInt(this double nm)
    {
        var i = 0;
        int.TryParse(Math.Round(nm).ToString(), out i);
        return i;
    }

    /// <summary>
    /// Compares LanguageID with ordinal, case-sensitive equality. GetAllDialects runs first, so the
    /// returned variants carry localized descriptions.
    /// </summary>
    public static List<LanguageVariant> GetLanguageDialects(string languageId)
    {
        return GetAllDialects().Where(x => x.LanguageID == languageId).ToList();
    }

    /// <summary>
    /// Keeps only dialects of the language whose variant id also appears in
    /// GalvaVioLanguageVariants.
    /// </summary>
    public static List<LanguageVariant> GetGalvaVioLanguageDialects(string languageId)
    {
        return GetAllDialects()
            .Where(x => x.LanguageID == languageId &&
                        GalvaVioLanguageVariants.Exists(y =>
                            y.LanguageVariantId == x.LanguageVariantId)).ToList();
    }

    public static List<Language> GetMotherTongueLanguages()
    {
        return DefaultLanguages.Where(x => x.UsedForMotherTongue).ToList();
    }

    public static bool IsSupportedApp(string applicationName)
    {
        return SupportedApplications.Any(x => x.Name != null && x.Name.EqualTo(applicationName));
    }

    /// <summary>
    /// function to get localized languages
    /// </summary>
    /// <returns></returns>
    public static List<Language> GetDefaultLanguages()
    {
        var languages = new List<Language>();
        // The shared DefaultLanguages objects are changed in place. The returned list is new, but
        // it holds those same instances.
        DefaultLanguages.ForEach(x =>
        {
            var lang = LocalizationProvider.GetLocalizedString(x.LanguageId);
            // When the localizer returns the key itself, treated here as no translation, the
            // existing name is kept.
            x.LanguageName = lang == x.LanguageId ? x.LanguageName : lang;
            languages.Add(x);
        });
        return languages;
    }

    /// <summary>
    /// function to get localized dialects 
    /// </summary>
    /// <returns></returns>
    public static List<LanguageVariant> GetAllDialects()
    {
        var languages = new List<LanguageVariant>();
        DefaultLanguageVariants.ForEach(x =>
        {
            var lang = LocalizationProvider.GetLocalizedString(x.LanguageVariantId);
            // Same rule as for languages: an echoed key leaves the stored description unchanged.
            x.LanguageNameDescription = lang == x.LanguageVariantId ? x.LanguageNameDescription : lang;
            languages.Add(x);
        });
        return languages;
    }

    /// <summary>
    /// The result always starts with "?", so an empty collection gives "?". A key with several
    /// values produces one escaped key=value pair per value, joined by "&amp;".
    /// </summary>
    public static string ToQueryString(this NameValueCollection nvc)
    {
        var sb = new StringBuilder("?");

        var first = true;

        foreach (string key in nvc.AllKeys)
            foreach (var value in nvc.GetValues(key))
            {
                if (!first) sb.Append("&");

                sb.AppendFormat("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(value));

                first = false;
            }

        return sb.ToString();
    }

    private static string? GetMachineGuid()
    {
        // Opens the 64-bit registry view so a 32-bit process reads the native key and is not
        // redirected to WOW6432Node.
        using var baseKey = RegistryKey.OpenBaseKey(
            RegistryHive.LocalMachine,
            RegistryView.Registry64);

        using var key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
        if (key == null) return null;

        var value = key.GetValue("MachineGuid") as string;
        // Returns null for a missing or blank value, which lets GetDeviceId fall through to its
        // next source.
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }

    public static string? GetProcessorId()
    {
        using var searcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor");
        // Returns the ProcessorId of the first Win32_Processor instance WMI reports, or null when
        // there is none.
        return searcher.Get().Cast<ManagementObject>().Select(processor => processor["ProcessorId"] as string).FirstOrDefault();
    }

    /// <summary>
    /// Tries three sources in order and swallows any exception from the first two. The random
    /// fallback is different on every call, so the id is stable only when the registry or WMI
    /// lookup succeeds.
    /// </summary>
    public static string GetDeviceId()
    {
        // 1) Stable machine id from the registry
        try
        {
            var guid = GetMachineGuid();
            if (!string.IsNullOrWhiteSpace(guid))
                return guid;
        }
        catch
        {
            /* ignore */
        }

        // 2) Processor ID
        try
        {
            var cpuId = GetProcessorId();
            if (!string.IsNullOrWhiteSpace(cpuId))
                return cpuId;
        }
        catch
        {
            /* ignore */
        }

        // 3) Last-resort random ID so you never return empty
        return Guid.NewGuid().ToString();
    }

    public static void RestartApplicationViaUrl(string uriProtocolName)
    {
        // Returns without doing anything unless the argument is a valid URI scheme name.
        if (!Uri.CheckSchemeName(uriProtocolName))
            return;

        var script =
            $"timeout /t 2 && explorer.exe {uriProtocolName}://forcedRestart";
        var scriptPath = Path.Combine(Path.GetTempPath(), "restart.bat");

        // Each call overwrites the same restart.bat in the temp folder.
        File.WriteAllText(scriptPath, script);
        // Runs hidden and is not awaited, so this method returns at once.
        Process.Start(new ProcessStartInfo
        {
            FileName = "cmd.exe",
            Arguments = $"/C \"{scriptPath}\"",
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden
        });
    }

    public static string GetCurrentVersion()
    {
        // Returns an empty string when there is no entry assembly or it has no version.
        return System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// Uses List.Contains, which means default equality and a linear scan. It returns the same list
    /// so calls can be chained.
    /// </summary>
    public static List<T> AddIfNotExists<T>(this List<T> list, T value)
    {
        if (!list.Contains(value))
            list.Add(value);
        return list;
    }

    /// <summary>
    /// Checks the native and WOW6432Node uninstall paths under both LocalMachine and CurrentUser.
    /// It returns true on the first DisplayName that contains appName, ignoring case, so a partial
    /// name can match.
    /// </summary>
    public static bool IsAppInRegistery(string appName)
    {
        var uninstallKeys = new[]
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        // Missing uninstall keys are skipped.
        foreach (var rootHive in new[] { Registry.LocalMachine, Registry.CurrentUser })
            foreach (var uninstallKey in uninstallKeys)
            {
                using (var key = rootHive.OpenSubKey(uninstallKey))
                {
                    if (key == null)
                        continue;
                    foreach (var subKeyName in key.GetSubKeyNames())
                        using (var subKey = key.OpenSubKey(subKeyName))
                        {
                            if (subKey == null)
                                continue;
                            var displayName = subKey.GetValue("DisplayName") as string;
                            if (!string.IsNullOrEmpty(displayName) &&
                                displayName.Contains(appName, StringComparison.OrdinalIgnoreCase))
                                return true;
                        }
                }
            }

        return false;
    }

    /// <summary>
    /// Matches appName as a substring of the whole PowerShell table text, column header included.
    /// </summary>
    private static bool IsPackageInstalled(string appName)
    {
        using var process = new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = "powershell",
                Arguments = "Get-Package | Select-Object -Property Name",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            }
        };

        try
        {
            process.Start();
            // Reads all output before WaitForExit so a full output pipe cannot block the child
            // while this thread waits. Any failure, including PowerShell not starting, returns
            // false.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            return output.Contains(appName, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Same approach as IsPackageInstalled, but lists Appx packages.
    /// </summary>
    private static bool IsAppxPackageInstalled(string appName)
    {
        using var process = new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = "powershell",
                Arguments = "Get-AppxPackage | Select-Object -Property Name",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            }
        };

        try
        {
            process.Start();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            return output.Contains(appName, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }


    /// <summary>
    /// Enum.TryParse is case-sensitive here and also accepts numeric strings. Once it parses, that
    /// result is returned even if it is null, and the HasProcessName search below is not tried.
    /// </summary>
    public static SupportedApplication? GetSupportedApplicationFromProcessName(string processName)
    {
        // 1) Try enum match first
        if (Enum.TryParse<SupportedProcess>(processName, ignoreCase: false, out var processEnum))
            return SupportedApplications?.FirstOrDefault(app =>
                app.SupportedProcesses?.Contains(processEnum) == true);


        // Falls back to the first application that has any process whose HasProcessName matches.
        return SupportedApplications?.FirstOrDefault(supportedApp =>
            supportedApp.SupportedProcesses?.Any(sp =>
                sp.HasProcessName(processName)) == true);
    }

    /// <summary>
    /// Returns the first SupportedProcess, in declaration order, whose HasProcessName matches. Null
    /// or empty input returns null.
    /// </summary>
    public static SupportedProcess? FindProcessByString(string processName)
    {
        if (string.IsNullOrEmpty(processName))
            return null;

        foreach (SupportedProcess p in Enum.GetValues(typeof(SupportedProcess)))
            if (p.HasProcessName(processName))
                return p;

        return null;
    }

    /// <summary>
    /// The continuation runs whether the delay finished or was cancelled, so the token check inside
    /// it is what stops the action. Only TaskCanceledException thrown by the action is caught.
    /// </summary>
    public static async void ExecuteDelayed(int millis, Action action, CancellationToken token)
    {
        await Task.Delay(millis, token).ContinueWith(c =>
        {
            try
            {
                if (!token.IsCancellationRequested)
                {
                    action?.Invoke();
                }
            }
            catch (TaskCanceledException)
            {
                // Task was canceled, ignore
            }
        }, TaskContinuationOptions.ExecuteSynchronously);
    }

    /// <summary>
    /// Returns the brush colour as a hex string, for example "#FF0078D7". Any failure returns the
    /// fallback: no current Application, a missing key, or a resource that is not a
    /// SolidColorBrush.
    /// </summary>
    public static string TryGetColor(string key, string fallback)
    {
        // 1) Get the resource
        try
        {
            if (System.Windows.Application.Current.Resources.Contains(key))
            {
                System.Windows.Media.Color color = ((System.Windows.Media.SolidColorBrush)System.Windows.Application.Current.FindResource(key)).Color;
                return color.ToString();
            }
        }
        catch
        {
            return fallback;
        }

        return fallback;
    }

    /// <summary>
    /// The value is read as DateTime ticks. Empty or non-numeric input returns DateTime.MinValue,
    /// and tick counts outside DateTime's range make the constructor throw.
    /// </summary>
    public static DateTime ParseTokenExpiration(string value)
    {
        if (string.IsNullOrEmpty(value))
            return default;

        if (!long.TryParse(value, out var ticks))
            return default;

        return new DateTime(ticks);
    }

    public static string GetTranslationLanguageFullNameFromLanguageCode(Models.CoreChecker.Language? language)
    {
        // Strips the region suffix, so "English (US)" becomes "English". A null language or name
        // gives an empty string.
        return language?.Name?.Replace(" (US)", "").Replace(" (UK)", "") ?? string.Empty;
    }

    public static void OpenUrl(string urlToOpen)
    {
        try
        {
            // UriBuilder adds the http scheme when it is missing. Failures are logged at Debug
            // level and not rethrown.
            var uriBuilder = new UriBuilder(urlToOpen);
            Process.Start(new ProcessStartInfo { FileName = uriBuilder.ToString(), UseShellExecute = true });
        }
        catch (Exception e)
        {
            LogManager.GetCurrentClassLogger().Debug(e, "Failed to open URL (" + urlToOpen + ") in browser");
        }
    }

    /// <summary>
    /// Converts an array of text strings into an array of Paragraph objects
    /// </summary>
    /// <param name="paragraphs">Array of text strings (paragraphs)</param>
    /// <returns>Array of Paragraph objects created from the input text strings</returns>
    public static Paragraph[] ProcessParagraphs(string[] paragraphs)
    {
        if (paragraphs == null || paragraphs.Length == 0)
            return Array.Empty<Paragraph>();

        var result = new List<Paragraph>();

        // Blank lines become empty placeholders. Lines whose first non-space character is in
        // BulletChars become list items with that character removed, and all other lines are kept
        // as they are, leading whitespace included.
        foreach (var line in paragraphs)
            if (string.IsNullOrWhiteSpace(line))
                result.Add(new Paragraph
                {
                    OriginalText = "Placeholder",
                    IsEmpty = true
                });
            else if (Constants.BulletChars.Contains(line.TrimStart()[0]))
                result.Add(new Paragraph
                {
                    OriginalText = line.TrimStart().Substring(1),
                    IsList = true,
                    ListCharacter = line.TrimStart()[0].ToString()
                });
            else
                result.Add(new Paragraph
                {
                    OriginalText = line
                });

        return result.ToArray();
    }

    /// <summary>
    /// Stitches an array of Paragraph objects back into a single text string
    /// </summary>
    /// <param name="paragraphs">Array of Paragraph objects to stitch together</param>
    /// <returns>Combined text string with all paragraphs</returns>
    public static string StitchParagraphs(Paragraph[] paragraphs)
    {
        if (paragraphs == null || paragraphs.Length == 0)
            return string.Empty;

        // Builds the output from ProcessedText, not OriginalText. Empty paragraphs become blank
        // lines, and list items get their bullet plus one space in front.
        var lines = paragraphs.Select(paragraph =>
        {
            if (paragraph.IsEmpty)
                return string.Empty;

            return paragraph.IsList
                ? $"{paragraph.ListCharacter} {paragraph.ProcessedText}"
                : paragraph.ProcessedText;
        });

        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// Converts a product name to its corresponding ProductType enum value.
    /// </summary>
    /// <param name="name">The product name to convert (case-insensitive).</param>
    /// <returns>The corresponding ProductType, or ProductType.Unknown if no match is found.</returns>
    public static ProductType GetProductTypeFromString(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return ProductType.Unknown;

        var normalized = name.Trim().ToLowerInvariant();

        // Keywords are tried in this order and the first substring match wins, so "word for
        // chrome" returns ChromeExtension.
        foreach (var (keyword, productType) in new[]
        {
                     ("chrome", ProductType.ChromeExtension),
                     ("edge", ProductType.EdgeExtension),
                     ("webapp", ProductType.WebApp),
                     ("word", ProductType.WordPlugin)
                 })
            if (normalized.Contains(keyword))
                return productType;

        return ProductType.Unknown;
    }
}
