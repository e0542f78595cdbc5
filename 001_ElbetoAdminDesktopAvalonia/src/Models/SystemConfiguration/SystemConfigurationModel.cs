/*
 * Carries the last sync time as display text.
 */
namespace Elbeto.Admin.Desktop.Avalonia.Models.SystemConfiguration;

public class SystemConfigurationModel
{
    public string LastSyncTime { get; set; }
}
