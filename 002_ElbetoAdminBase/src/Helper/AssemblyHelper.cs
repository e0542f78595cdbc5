/*
 * Facts about the running application's assembly.
 */
using System.Reflection;

namespace Elbeto.Admin.Base.Helper;

public static class AssemblyHelper
{
    /// <summary>The entry assembly's version as major.minor.build, "1.0.0" when it has none.</summary>
    public static string Version =>
        Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "1.0.0";
}
