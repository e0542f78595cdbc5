/*
 * Reads the tenant's tracker settings for the signed-in session at start.
 */
using System.Net;
using System.Text.Json;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Services;

namespace Elbeto.Admin.Base.Helper;

public static class SettingDataHelper
{
    /// <summary>Null without a session, when the server refuses or the answer is unreadable.</summary>
    public static async Task<TrackerSettingsDto?> GetSettingsAsync()
    {
        if (string.IsNullOrWhiteSpace(APIRequestHelper.DesktopAuthToken)) return null;

        var response = await APIRequestHelper.GetAPI(ApiUrlHelper.GetTrackerSettingsAPI, "Get tracker settings failed");
        if (response.StatusCode != HttpStatusCode.OK) return null;
        try
        {
            var json = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<ApiResponseWrapper<TrackerSettingsDto>>(
                json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })?.Result;
        }
        catch (JsonException ex)
        {
            LoggerService.LogToDesktopAuditFile("Tracker settings answer unreadable", ex);
            return null;
        }
    }
}
