/*
 * An application installed on this machine, and the list of added or removed ones sent for a user.
 */
namespace Elbeto.Admin.Base.Dtos
{
    public class InstalledAppDto
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Publisher { get; set; }
        public string InstallLocation { get; set; }
        public DateTime? InstallDate { get; set; }
        public long? InstallSizeBytes { get; set; }
        public bool IsUninstalled { get; set; }
    }

    public class UserInstalledAppsDto
    {
        public long UserId { get; set; }
        public List<InstalledAppDto> Apps { get; set; }
    }
}
