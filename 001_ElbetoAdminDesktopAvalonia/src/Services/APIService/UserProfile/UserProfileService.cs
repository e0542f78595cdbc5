/*
 * Fetches the signed-in user's editable profile with one GET through APIRequestHelper and turns
 * the outcome into a pair. The pair holds the profile when the server answers 200, a true flag on
 * 401 or 403, and (null, false) for any other status or any exception.
 */
using System.Net;
using System.Text.Json;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Models.Authentication;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.UserProfile
{
    public class UserProfileService : IUserProfileService, IApiService
    {
        private readonly ILoggerService _logger;

        public UserProfileService(ILoggerService logger)
        {
            _logger = logger;
            _logger.Logger.Info("UserProfileService initialized");
        }

        /// <summary>
        /// A null profile alone does not tell an auth failure from other failures; only the second
        /// value marks 401 or 403.
        /// </summary>
        public async Task<(UserProfileDetailsDto? UserProfileDetailsDto, bool IsUnauthorized)> GetUserProfileAsync()
        {
            try
            {
                _logger.Logger.Info("Fetching user profile from API");
                
                var response = await APIRequestHelper.GetAPI(
                    ApiUrlHelper.AvaloniaUrls.User.GetCurrentUserProfileForEdit,
                    DesktopTrackerMessage.UserNotFound);

                if (response.IsSuccessStatusCode)
                {
                    // A 2xx status other than 200, such as 204, skips this block and ends at the
                    // warning below with (null, false).
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        // Reads property names case-insensitively, as the settings and project
                        // calls do.
                        var result = JsonSerializer.Deserialize<AuthenticateApiResponseModel<UserProfileDetailsDto>?>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                        
                        _logger.Logger.Info("User profile received from API");
                        return (result?.Result, false);
                    }
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                {
                    return (null, true);
                }

                _logger.Logger.Warn($"GetUserProfileAsync failed — Status: {response.StatusCode}");
                return (null, false);
            }
            catch (Exception ex)
            {
                // Exceptions from the request or the JSON parse are logged and become a plain
                // failure, never the unauthorized flag.
                await ex.LogErrorAsync(DesktopTrackerMessage.UN_HANDLE_EXCEPTION);
                return (null, false);
            }
        }
    }
}
