/*
 * Fetches tracker settings from the server as a DTO paired with a flag.
 */
using System.Threading.Tasks;
using Elbeto.Admin.Base.Dtos;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.Settings;
public interface ISettingService : IApiService
{
    Task<(TrackerSettingsDto TrackerSettingsDto, bool IsUnauthorized)> GetTrackerSettingsAsync();
}
