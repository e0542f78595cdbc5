/*
 * Signs in at start with the desktop token an installer left in the token file.
 */
using System.Net;
using System.Text.Json;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Services;

namespace Elbeto.Admin.Base.Helper;

internal static class DesktopAuthHelper
{
    /// <summary>
    /// Returns the user, a fresh token and the company's API root, or null when the server refuses
    /// the token or cannot be reached.
    /// </summary>
    public static async Task<AuthenticateResultModel?> TryLoginWithDesktopToken(string authToken, string companyToken, string machineName)
    {
        var response = await APIRequestHelper.PostAnonymousAPI(
            new { AuthToken = authToken, CompanyToken = companyToken, MachineName = machineName },
            ApiUrlHelper.LoginWithTenantSecretKeyAPI,
            "Login with desktop token failed");
        if (response.StatusCode != HttpStatusCode.OK) return null;

        try
        {
            var json = await response.Content.ReadAsStringAsync();
            var result = JsonSerializer.Deserialize<ApiResponseWrapper<AuthenticateResultModel>>(
                json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })?.Result;
            return string.IsNullOrWhiteSpace(result?.DesktopAuthToken) ? null : result;
        }
        catch (JsonException ex)
        {
            LoggerService.LogToDesktopAuditFile("Desktop token login answer unreadable", ex);
            return null;
        }
    }
}
