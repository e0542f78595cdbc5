/*
 * Sends this machine's inventory to the server for the signed-in user.
 */
using System.Net;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Base.Helper.SystemInformation;

namespace Elbeto.Admin.Base.Services;

public class SystemConfigurationService
{
    /// <summary>(sent, force logout): sent on a 2xx answer, force logout on 401 or 403.</summary>
    public async Task<(bool, bool)> SendUserSystemInfoToServerAsync(long userId)
    {
        if (userId <= 0) return (false, false);
        try
        {
            var url = CommonConsts.IsAvalonia
                ? ApiUrlHelper.AvaloniaUrls.TrackerLog.PostUserSystemInfoAPI
                : ApiUrlHelper.PostUserSystemInformationAPI;
            var response = await APIRequestHelper.PostAPI(SystemInformationHelper.GetSystemInfo(), url, "Send system information failed");
            bool forceLogout = response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden;
            return (response.IsSuccessStatusCode, forceLogout);
        }
        catch (PlatformNotSupportedException ex)
        {
            LoggerService.LogToDesktopAuditFile("System information not sent", ex);
            return (false, false);
        }
    }
}
