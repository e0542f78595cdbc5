/*
 * Sends one user's tracker log data to the server and returns a boolean result.
 */
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Elbeto.Admin.Base.Dtos;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.TrackerLog
{
    public interface ITrackerLogService : IApiService
    {
         Task<bool> SendTrackerLogDataToServerAsync(long userId);
    }
}
