/*
 * Local storage names of the tracker: its folder, database and tables, and the display names of
 * the three tracking modes.
 */
namespace Elbeto.Admin.Desktop.Avalonia.Common;

public static class DesktopTrackerVariable
{
    public const string ElbetoDesktopTrackerFolderParent = "ElbetoTeams";
    public const string ScreenShotFolderName = "ScreenShots";

    public static readonly string DbPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
        ElbetoDesktopTrackerFolderParent, "ElbetoTeams.db");

    public const string DesktopAppsTable = "DesktopApps";
    public const string DesktopAuthenticationTable = "DesktopAuthentication";
    public const string DesktopSettingsTable = "DesktopSettings";
    public const string DesktopUserProfileTable = "DesktopUserProfile";

    public const string WorkingMode = "Working";
    public const string PrivateMode = "Private";
    public const string MeetingMode = "Meeting";
}
