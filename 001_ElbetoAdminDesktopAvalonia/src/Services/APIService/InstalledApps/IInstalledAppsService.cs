/*
 * Reads the apps installed on this machine and sends one user's app list to the server, getting
 * two flags back.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elbeto.Admin.Base.Dtos;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.InstalledApps
{
    public interface IInstalledAppsService : IApiService
    {
        List<InstalledAppDto> GetLocalInstalledApps();
        Task<(bool success, bool unauthorized)> SendInstalledAppsToServerAsync(long userId, List<InstalledAppDto> apps);
    }
}
