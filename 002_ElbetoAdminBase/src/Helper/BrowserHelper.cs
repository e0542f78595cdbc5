/*
 * Classifies a process name as one of a fixed set of web browsers by an exact, case-insensitive
 * lookup in a name table, returning a single flag or None. The string overload of IsBrowser is
 * built on that lookup.
 */
namespace Elbeto.Admin.Base.Helper
{
    using System.Collections.Frozen;
    using System;
    using System.Collections.Generic;

    public class BrowserHelper
    {
        /// <summary>
        /// With ushort as the base type, the 16 flags use every bit: 1 &lt;&lt; 15 is 32768, the
        /// top bit of 65535, so another entry would need a wider base type.
        /// </summary>
        [Flags]
        public enum KnownApps : ushort
        {
            None = 0,
            Chrome = 1 << 0,   // 1
            Edge = 1 << 1,   // 2
            Firefox = 1 << 2,   // 4
            Brave = 1 << 3,   // 8
            Opera = 1 << 4,   // 16
            Safari = 1 << 5,   // 32
            InternetExplorer = 1 << 6,   // 64
            Vivaldi = 1 << 7,   // 128
            Arc = 1 << 8,   // 256
            OperaGX = 1 << 9,   // 512
            Zen = 1 << 10,  // 1024
            Yandex = 1 << 11,  // 2048
            Tor = 1 << 12,  // 4096
            Slimjet = 1 << 13,  // 8192
            Iridium = 1 << 14,  // 16384
            UngoogledChromium = 1 << 15, // 32768
        }

        // Map lower-cased process names to enum flags
        private static readonly Dictionary<string, KnownApps> AppToFlag = new(StringComparer.OrdinalIgnoreCase)
        {
            ["chrome"] = KnownApps.Chrome,
            ["msedge"] = KnownApps.Edge,
            ["edge"] = KnownApps.Edge,
            ["firefox"] = KnownApps.Firefox,
            ["brave"] = KnownApps.Brave,
            ["opera"] = KnownApps.Opera,
            ["safari"] = KnownApps.Safari,
            ["iexplore"] = KnownApps.InternetExplorer,
            ["internet explorer"] = KnownApps.InternetExplorer,
            ["vivaldi"] = KnownApps.Vivaldi,
            ["arc"] = KnownApps.Arc,
            ["opera gx"] = KnownApps.OperaGX,
            ["operagx"] = KnownApps.OperaGX,
            ["zen"] = KnownApps.Zen,
            ["yandex"] = KnownApps.Yandex,
            ["tor"] = KnownApps.Tor,
            ["slimjet"] = KnownApps.Slimjet,
            ["iridium"] = KnownApps.Iridium,
            ["chromium"] = KnownApps.UngoogledChromium,
        };

        /// <summary>
        /// Get the enum flag for the given process name (case-insensitive).
        /// Returns KnownApps.None if not recognized.
        /// </summary>
        public static KnownApps GetAppType(string processName)
        {
            // Null, empty and whitespace-only names return None without a lookup. Otherwise the
            // whole name must match a key, so "CHROME" gives Chrome, "chrome.exe" gives None, and
            // "chromium" maps to UngoogledChromium.
            if (string.IsNullOrWhiteSpace(processName))
            {
                return KnownApps.None;
            }

            // Normalize and direct dictionary lookup (O(1)).
            return AppToFlag.TryGetValue(processName.ToLowerInvariant(), out KnownApps app)
                ? app
                : KnownApps.None;
        }

        /// <summary>
        /// Convenience: true if the process name is one of the known browsers.
        /// </summary>
        public static bool IsBrowser(string processName)
        {
            // True for any mapped alias; for example, both "msedge" and "edge" count as browsers,
            // while an unknown or blank name gives false.
            return GetAppType(processName) != KnownApps.None;
        }

        /// <summary>
        /// Check whether a specific flag is set.
        /// </summary>
        public static bool IsBrowser(KnownApps app)
        {
            return app != KnownApps.None;
        }
    }
}
