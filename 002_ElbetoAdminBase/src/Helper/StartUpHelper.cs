/*
 * Turns running the agent when the user logs in on or off. On Linux this is an XDG autostart entry
 * that starts the current executable.
 */
using Elbeto.Admin.Base.Services;

namespace Elbeto.Admin.Base.Helper;

public static class StartUpHelper
{
    private static readonly string AutostartFile = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "autostart", "elbeto-teams.desktop");

    public static Task ConfigureRunOnStartupAsync(bool runOnStartup)
    {
        return Task.Run(() =>
        {
            if (!OperatingSystem.IsLinux()) return;
            try
            {
                if (!runOnStartup)
                {
                    if (File.Exists(AutostartFile)) File.Delete(AutostartFile);
                    return;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(AutostartFile)!);
                File.WriteAllText(AutostartFile,
                    "[Desktop Entry]\nType=Application\nName=Elbeto Teams\n" +
                    $"Exec=\"{Environment.ProcessPath}\"\nX-GNOME-Autostart-enabled=true\n");
            }
            catch (Exception ex)
            {
                LoggerService.LogToDesktopAuditFile("Run on startup setup failed", ex);
            }
        });
    }
}
