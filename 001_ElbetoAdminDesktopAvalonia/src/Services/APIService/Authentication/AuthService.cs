/*
 * Signs the user in against the admin server, either with user name, password and optional tenancy
 * or with a one-time desktop token, and fetches the tracker settings. Both login methods are
 * explicit IAuthService implementations, reachable only through the interface. Each turns any
 * non-200 reply into a failure model instead of throwing on the status. Tracker settings come back
 * as a tuple whose flag marks a 401 or 403, letting callers tell a rejected session from missing
 * settings.
 */
using System.Net;
using System.Text.Json;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Models.Authentication;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.Authentication
{
    public class AuthService : IAuthService, IApiService
    {
        private readonly ILoggerService _logger;

        public AuthService(ILoggerService logger)
        {
            _logger = logger;
            _logger.Logger.Info("AuthService initialized.");
        }

        /// <summary>
        /// User login
        /// </summary>
        async Task<AuthenticateApiResponseModel<AuthenticateResultModel>?> IAuthService.LoginAsync(LoginModel loginData)
        {
            _logger.Logger.Info($"Login attempt for user {loginData?.UserName}");

            var requestID = Guid.NewGuid().ToString();
            var date = DateTime.UtcNow.Ticks.ToString();

            // The tenancy name is joined with a fresh request id and the current UTC ticks as
            // name#id#ticks before encryption, so each attempt sends a different ciphertext; a
            // blank tenancy sends null.
            var tenancyName = !string.IsNullOrWhiteSpace(loginData.TenancyName) ? EncryptionDecryptionHelper.Encrypt($"{loginData.TenancyName!}#{requestID}#{date}") : null;

            var loginDatas = new AuthenticateModel()
            {
                UserNameOrEmailAddress = loginData.UserName,
                Password = loginData.Password,
                TenancyName = tenancyName
            };

            var response = await APIRequestHelper.PostAnonymousAPI<AuthenticateModel>(
                loginDatas,
                ApiUrlHelper.AvaloniaUrls.Authentication.LoginAPI,
                DesktopTrackerMessage.AuthenticationFailed);

            // Only 200 counts as success; every other status, including other 2xx codes, builds
            // the failure model below.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var json = await response.Content.ReadAsStringAsync();

                var settings = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };

                var result = JsonSerializer.Deserialize<AuthenticateApiResponseModel<AuthenticateResultModel>>(json,settings);

                // A 200 without a Result is still returned as is; the user id is logged only when
                // present.
                if (result?.Result != null)
                {
                    long userId = result.Result.UserId;
                    _logger.Logger.Info($"Login successful. UserId: {userId}");
                }

                return result;
            }

            _logger.Logger.Error("Login failed.");

            return new AuthenticateApiResponseModel<AuthenticateResultModel>
            {
                Success = false,
                Error = "Unable to login: " + response
            };
        }

        /// <summary>
        /// Gets the tracker settings asynchronous.
        /// </summary>
        /// <returns>A Task.</returns>
        public async Task<(TrackerSettingsDto? Result, bool Unauthorized)> GetTrackerSettingsAsync()
        {
            _logger.Logger.Info("Fetching tracker settings…");

            var response = await APIRequestHelper.GetAPI(
                ApiUrlHelper.AvaloniaUrls.TrackerLog.GetAllAPI,
                DesktopTrackerMessage.SettingsNotFound
            );

            // Three outcomes: 200 gives the parsed settings, another 2xx gives null, and 401 or
            // 403 sets the unauthorized flag; any other status gives null without it.
            if (response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    var settings = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    };

                    var result = JsonSerializer.Deserialize<AuthenticateApiResponseModel<TrackerSettingsDto>>(json, settings);

                    _logger.Logger.Info("Tracker settings fetched successfully.");
                    // Result may be null when the body carries none, which callers cannot tell
                    // apart from the not-found case.
                    return (result?.Result, false);
                }

                _logger.Logger.Warn("Tracker settings not found.");
                return (null, false);
            }

            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
            {
                return (null, true);
            }

            _logger.Logger.Warn("Tracker settings not found.");
            return (null, false);
        }


        /// <summary>
        /// Login with DesktopAuth token asynchronous.
        /// </summary>
        /// <param name="input">The token request.</param>
        /// <returns>A Task.</returns>
        async Task<AuthenticateApiResponseModel<AuthenticateResultModel>?> IAuthService.LoginWithDesktopAuthTokenAsync(DesktopAuthTokenRequestModel input)
        {
            _logger.Logger.Info("Login with desktop token request initiated.");

            // Only the token is copied into a new request object, so nothing else on the input is
            // sent.
            var response = await APIRequestHelper.PostAnonymousAPI<DesktopAuthTokenRequestModel>(
                new DesktopAuthTokenRequestModel()
                {
                    Token = input.Token
                },
                ApiUrlHelper.AvaloniaUrls.Authentication.LoginWithDesktopAuthTokenAPI,
                DesktopTrackerMessage.AuthenticationFailed);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                // As in the password login, JSON property names match the model's in any case.
                var result = JsonSerializer.Deserialize<AuthenticateApiResponseModel<AuthenticateResultModel>>(
                    await response.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                _logger.Logger.Info("Login with desktop token succeeded.");
                return result;
            }

            _logger.Logger.Error("Login with desktop token failed.");

            return new AuthenticateApiResponseModel<AuthenticateResultModel>
            {
                Success = false,
                Error = "Unable to login: " + response
            };
        }
    }
}
