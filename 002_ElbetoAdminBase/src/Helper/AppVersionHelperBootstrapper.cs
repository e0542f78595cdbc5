/*
 * The agent's version as the startup code tags it onto the desktop auth token.
 */
namespace Elbeto.Admin.Base.Helper;

public static class AppVersionHelperBootstrapper
{
    public static string DesktopLiteVersion => AssemblyHelper.Version;
}
