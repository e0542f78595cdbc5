/*
 * Fetches the tracker settings with one GET and returns them with an unauthorized flag. The pair
 * holds the settings on 200, (null, true) on 401 or 403, and (null, false) on any other status.
 */
using System.Net;
using System.Text.Json;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Models.Authentication;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.Settings
{
    public class SettingService : ISettingService, IApiService
    {
        private readonly ILoggerService _logger;

        public SettingService(ILoggerService logger)
        {
            _logger = logger;
            _logger.Logger.Info("SettingService initialized");
        }

        /// <summary>
        /// There is no try/catch here, so a failed request or malformed JSON throws to the caller
        /// instead of returning a pair.
        /// </summary>
        public async Task<(TrackerSettingsDto? TrackerSettingsDto, bool IsUnauthorized)> GetTrackerSettingsAsync()
        {
            _logger.Logger.Info("Requesting tracker settings from API");
            var response = await APIRequestHelper.GetAPI(
                ApiUrlHelper.AvaloniaUrls.TrackerLog.GetAllAPI,
                DesktopTrackerMessage.SettingsNotFound
            );

            if (response.IsSuccessStatusCode)
            {
                // A 2xx status other than 200 skips this block and falls through to the warning,
                // returning (null, false).
                if (response.StatusCode is HttpStatusCode.OK)
                {
                    _logger.Logger.Info("Tracker settings retrieved successfully");

                    var json = await response.Content.ReadAsStringAsync();
                    // Case-insensitive matching lets camelCase JSON fill the DTO's PascalCase
                    // properties.
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    var result = JsonSerializer.Deserialize<AuthenticateApiResponseModel<TrackerSettingsDto>?>(json, options);


                    return (result?.Result, false);
                }
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
            {
                return (null, true);
            }

            _logger.Logger.Warn($"GetTrackerSettingsAsync failed: status code {response.StatusCode}");
            return (null, false);
        }
    }
}
