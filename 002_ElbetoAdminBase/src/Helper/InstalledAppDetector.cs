/*
 * Builds a list of installed desktop applications by reading every subkey under the native and
 * WOW6432Node uninstall keys of both the machine and current-user hives. Entries are dropped when
 * they have no display name or are flagged as system components, updates or child entries. Each
 * remaining entry gets a trimmed name, version and publisher, plus an install folder found through
 * a chain of fallbacks. Its date comes from the registry, or else from the folder's creation time,
 * and its size is converted from kilobytes. The combined list is then deduplicated by name and
 * sorted.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Elbeto.Admin.Base.Dtos;

namespace Elbeto.Admin.Base.Helper;

public class InstalledAppDetector
{
    public static List<InstalledAppDto> GetInstalledApps()
    {
        return GetWindowsApps();
    }

    private static List<InstalledAppDto> GetWindowsApps()
    {
        var allApps = new List<InstalledAppDto>();

        string[] uninstallPaths =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        // The four hive and path pairs are read in a fixed order, machine before user and native
        // before WOW6432Node, and that order decides which duplicate survives later.
        foreach (var hiveRoot in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
        {
            foreach (var uninstallPath in uninstallPaths)
            {
                try
                {
                    // The 64-bit view is opened explicitly, so the WOW6432Node path is read by its
                    // literal name rather than through redirection.
                    using var baseKey = RegistryKey.OpenBaseKey(hiveRoot, RegistryView.Registry64);
                    using var uninstallKey = baseKey.OpenSubKey(uninstallPath);

                    // A missing key, such as WOW6432Node under the current-user hive, skips only
                    // that pair.
                    if (uninstallKey == null)
                        continue;

                    foreach (var subKeyName in uninstallKey.GetSubKeyNames())
                    {
                        // Each entry has its own try, so one unreadable subkey loses only that
                        // application, while the outer try drops a whole hive and path pair.
                        try
                        {
                            using var appKey = uninstallKey.OpenSubKey(subKeyName);

                            if (appKey == null)
                                continue;

                            var displayName = appKey.GetValue("DisplayName") as string;
                            var uninstallString = appKey.GetValue("UninstallString") as string;
                            var systemComponent = appKey.GetValue("SystemComponent");
                            var releaseType = appKey.GetValue("ReleaseType") as string;
                            var parentKeyName = appKey.GetValue("ParentKeyName") as string;

                            if (string.IsNullOrWhiteSpace(displayName))
                                continue;

                            // Hide OS components
                            if (systemComponent is int sc && sc == 1)
                                continue;

                            // Hide updates/hotfixes
                            if (!string.IsNullOrWhiteSpace(releaseType))
                                continue;

                            // Hide child/component entries
                            if (!string.IsNullOrWhiteSpace(parentKeyName))
                                continue;

                            var installLocation = ResolveInstallLocation(
                                (appKey.GetValue("InstallLocation") as string)?.Trim(),
                                uninstallString?.Trim(),
                                (appKey.GetValue("DisplayIcon") as string)?.Trim(),
                                (appKey.GetValue("InstallSource") as string)?.Trim(),
                                displayName.Trim());

                            allApps.Add(new InstalledAppDto
                            {
                                Name = displayName.Trim(),
                                Version = (appKey.GetValue("DisplayVersion") as string)?.Trim(),
                                Publisher = (appKey.GetValue("Publisher") as string)?.Trim(),
                                InstallLocation = installLocation,
                                InstallDate = ParseInstallDate(appKey.GetValue("InstallDate") as string)
                                              ?? GetFolderCreationDate(installLocation),
                                InstallSizeBytes = ParseInstallSize(appKey.GetValue("EstimatedSize"))
                            });
                        }
                        catch
                        {
                            // Skip broken registry entries safely
                        }
                    }
                }
                catch
                {
                    // Ignore inaccessible registry hives
                }
            }
        }

        // Deduplication ignores case and keeps the first occurrence, so a machine-wide native
        // entry beats a WOW6432Node or per-user entry with the same name regardless of version or
        // publisher.
        var uniqueApps = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var filteredApps = new List<InstalledAppDto>();

        foreach (var app in allApps)
        {
            if (uniqueApps.Add(app.Name))
                filteredApps.Add(app);
        }

        filteredApps.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));

        return filteredApps;
    }

    private static DateTime? ParseInstallDate(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        var formats = new[]
        {
            "yyyyMMdd",
            "MM-dd-yyyy",
            "dd-MM-yyyy",
            "yyyy-MM-dd",
            "MM/dd/yyyy"
        };

        // Exact formats are tried first with invariant culture; a dashed value whose first two
        // fields are both 12 or less matches month-first before day-first.
        if (DateTime.TryParseExact(raw.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var exact))
            return exact.Date;

        // The fallback uses the current culture, so the same text can parse differently under
        // other regional settings.
        if (DateTime.TryParse(raw.Trim(), out var general))
            return general.Date;

        return null;
    }

    /// <summary>
    /// Only int and long values are accepted, so a string or binary value gives null. Example: 2048
    /// becomes 2048 * 1024 = 2,097,152 bytes, and the long multiplier keeps large int values from
    /// overflowing.
    /// </summary>
    private static long? ParseInstallSize(object? raw)
    {
        // EstimatedSize is stored in kilobytes in the registry
        if (raw is int intVal)
            return intVal * 1024L;
        if (raw is long longVal)
            return longVal * 1024L;
        return null;
    }

    /// <summary>
    /// Tries five sources in order and returns the first that exists on disk; the DisplayIcon and
    /// UninstallString candidates yield the file's folder, not the file.
    /// </summary>
    private static string? ResolveInstallLocation(
        string? installLocation,
        string? uninstallString,
        string? displayIcon,
        string? installSource,
        string name)
    {
        // 1. Explicit InstallLocation is the most reliable signal
        if (!string.IsNullOrWhiteSpace(installLocation) && Directory.Exists(installLocation))
            return installLocation;

        // 2. DisplayIcon often points directly to the app exe
        if (!string.IsNullOrWhiteSpace(displayIcon))
        {
            try
            {
                // DisplayIcon may have a trailing icon index: "C:\App\app.exe,0"
                var path = displayIcon.Split(',')[0].Trim().Trim('"');
                // Executables under System32 or SysWOW64 are rejected, so a shared system program
                // never becomes the install folder.
                if (File.Exists(path) &&
                    !path.Contains("System32", StringComparison.OrdinalIgnoreCase) &&
                    !path.Contains("SysWOW64", StringComparison.OrdinalIgnoreCase))
                {
                    return Path.GetDirectoryName(path);
                }
            }
            catch { }
        }

        // 3. Extract executable from UninstallString (non-MSI only)
        if (!string.IsNullOrWhiteSpace(uninstallString) &&
            !uninstallString.Contains("MsiExec", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                var exePath = uninstallString.Trim();
                if (exePath.StartsWith('"'))
                {
                    var endQuote = exePath.IndexOf('"', 1);
                    if (endQuote > 1)
                        exePath = exePath[1..endQuote];
                }
                else
                {
                    exePath = exePath.Split(' ')[0];
                }

                exePath = exePath.Trim('"');

                if (File.Exists(exePath) &&
                    !exePath.Contains("System32", StringComparison.OrdinalIgnoreCase) &&
                    !exePath.Contains("SysWOW64", StringComparison.OrdinalIgnoreCase))
                {
                    return Path.GetDirectoryName(exePath);
                }
            }
            catch { }
        }

        // 4. InstallSource as another fallback
        if (!string.IsNullOrWhiteSpace(installSource) && Directory.Exists(installSource))
            return installSource;

        // 5. Hardcoded well-known app paths as last resort
        if (!string.IsNullOrWhiteSpace(name))
            return ResolveKnownAppPath(name);

        return null;
    }

    /// <summary>
    /// Checks name substrings group by group and returns the first existing shared product root,
    /// not an application-specific folder.
    /// </summary>
    private static string? ResolveKnownAppPath(string name)
    {
        // SQL Server / Browser for SQL Server — same install root
        if (name.Contains("SQL Server", StringComparison.OrdinalIgnoreCase) ||
            name.Contains("Browser for SQL", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var root in new[]
            {
                @"C:\Program Files\Microsoft SQL Server",
                @"C:\Program Files (x86)\Microsoft SQL Server"
            })
            {
                if (Directory.Exists(root))
                    return root;
            }
        }

        // Visual Studio variants
        if (name.Contains("Visual Studio", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var root in new[]
            {
                @"C:\Program Files\Microsoft Visual Studio",
                @"C:\Program Files (x86)\Microsoft Visual Studio"
            })
            {
                if (Directory.Exists(root))
                    return root;
            }
        }

        // ASP.NET Core / .NET Host bundle
        if (name.Contains("ASP.NET", StringComparison.OrdinalIgnoreCase) ||
            name.Contains("Windows Desktop Runtime", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var root in new[]
            {
                @"C:\Program Files\dotnet",
                @"C:\Program Files (x86)\dotnet"
            })
            {
                if (Directory.Exists(root))
                    return root;
            }
        }

        // Azure Data Studio
        if (name.Contains("Azure", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var root in new[]
            {
                @"C:\Program Files\Microsoft Azure",
                @"C:\Program Files (x86)\Microsoft Azure"
            })
            {
                if (Directory.Exists(root))
                    return root;
            }
        }

        return null;
    }

    /// <summary>
    /// Directory.GetCreationTime reports local time, and only its date part is kept; a blank or
    /// missing path gives null.
    /// </summary>
    private static DateTime? GetFolderCreationDate(string? path)
    {
        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            return null;

        return Directory.GetCreationTime(path).Date;
    }
}
