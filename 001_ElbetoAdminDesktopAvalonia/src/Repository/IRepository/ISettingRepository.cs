/*
 * Stores and reads tracker settings as one DTO, and exposes the last sync time as a string.
 */
using Elbeto.Admin.Base.Dtos;

namespace Elbeto.Admin.Desktop.Avalonia.Repository.IRepository
{
    public interface ISettingRepository : IDbOnlyService
    {
        TrackerSettingsDto GetSettings();
        void ClearSettings();
        void SaveSettings(TrackerSettingsDto trackerSettingsDto);
        string GetLastSyncTime();

    }

}
