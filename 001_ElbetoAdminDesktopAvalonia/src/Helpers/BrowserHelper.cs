/*
 * Tells whether a process belongs to a web browser by matching its name against a fixed list of
 * browser names.
 */
using System.Collections.Generic;

namespace Elbeto.Admin.Desktop.Avalonia.Helpers;

public class BrowserHelper
{
    public static bool IsBrowser(string processName)
    {
        if (string.IsNullOrWhiteSpace(processName))
        {
            return false;
        }

        // Matches by case-insensitive substring, so a process named Chrome matches the entry
        // chrome; null or blank names already returned false above.
        return BrowserNames.Any(b => processName.Contains(b, StringComparison.OrdinalIgnoreCase));
    }

    private static readonly List<string> BrowserNames = new()
    {
        "chrome", "msedge", "firefox", "brave", "opera", "safari", "internet explorer",
    };
}
