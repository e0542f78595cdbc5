/*
 * Small shared lookups.
 */
using Elbeto.Admin.Base.Helper;

namespace Elbeto.Admin.Desktop.Avalonia.Common;

public static class Miscellaneous
{
    /// <summary>The company server's root URL that API calls go to.</summary>
    public static string GetBaseUrl() => ApiUrlHelper.GetRootUrl();
}
