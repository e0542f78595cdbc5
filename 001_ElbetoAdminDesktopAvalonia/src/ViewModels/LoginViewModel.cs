/*
 * Wraps the auth service's two sign-in calls, by credentials and by a desktop token, and stores
 * the resulting user id and token through the profile repository. Both methods follow the same
 * path: log, await the auth service, then clear and resave the profile only when the response
 * succeeded and asks for no tenant choice or password reset. The response is always returned
 * unchanged, so the caller handles failures and any extra steps.
 */
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Desktop.Avalonia.Models.Authentication;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Authentication;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;

namespace Elbeto.Admin.Desktop.Avalonia.ViewModels
{
    public class LoginViewModel
    {
        private readonly IAuthService _authService;
        private readonly ILoggerService _logger;
        private readonly IDesktopAuthenticationRepository _desktopAuthenticationRepository;
        private readonly IUserProfileRepository _userProfileRepository;

        /// <summary>
        /// The logger is used inside the constructor, so it must be usable by the time the view
        /// model is built.
        /// </summary>
        public LoginViewModel(
            IAuthService authService,
            ILoggerService logger,
            IDesktopAuthenticationRepository desktopAuthenticationRepository,
            IUserProfileRepository userProfileRepository)
        {
            _authService = authService;
            _logger = logger;
            _desktopAuthenticationRepository = desktopAuthenticationRepository;

            _logger.Logger.Info("LoginViewModel initialized");
            _userProfileRepository = userProfileRepository;
        }

        // ---------------------------------------------------------
        // CREDENTIAL LOGIN
        // ---------------------------------------------------------
        public async Task<AuthenticateApiResponseModel<AuthenticateResultModel>?> LoginAsync(LoginModel loginData)
        {
            _logger.Logger.Info("LoginAsync started");
            var response = await _authService.LoginAsync(loginData);
            _logger.Logger.Info("LoginAsync response received");

            // The profile is written only when all four conditions hold. For example, Success true
            // with RequiresTenancySelection true skips the save and logs a warning, and the caller
            // still gets the response so it can drive tenant selection.
            if (response != null &&
                response.Result?.RequiresTenancySelection != true &&
                response.Result?.ShouldResetPassword != true &&
                response.Success)
            {
                _logger.Logger.Info("Login successful — saving authentication");
                // ClearUserProfile is called before SaveUserProfile on every accepted sign-in, so
                // each success replaces the stored profile rather than adding to it.
                _userProfileRepository.ClearUserProfile();

                _userProfileRepository.SaveUserProfile(new UserProfileDetailsDto()
                {
                    UserId = response.Result.UserId,
                    DesktopAuthToken = response.Result.DesktopAuthToken
                });
                _logger.Logger.Info("Authentication saved successfully");
            }
            else
            {
                _logger.Logger.Warn("Login failed or requires additional actions");
            }

            // Returned whether or not anything was saved; it is null when the auth service
            // returned null.
            return response;
        }

        // ---------------------------------------------------------
        // TOKEN LOGIN
        // ---------------------------------------------------------
        public async Task<AuthenticateApiResponseModel<AuthenticateResultModel>?> LoginWithDesktopAuthTokenAsync(DesktopAuthTokenRequestModel input)
        {
            _logger.Logger.Info("LoginWithDesktopAuthTokenAsync started");

            var response = await _authService.LoginWithDesktopAuthTokenAsync(input);

            _logger.Logger.Info("LoginWithDesktopAuthTokenAsync completed");

            // This is the same acceptance rule as the credential path, so a token sign-in that
            // needs a tenant choice or a password reset leaves the stored profile untouched.
            if (response != null &&
                response.Result?.RequiresTenancySelection != true &&
                response.Result?.ShouldResetPassword != true && response.Success)
            {
                _logger.Logger.Info("Login successful — saving authentication");
                _userProfileRepository.ClearUserProfile();
                // The stored token comes from the response, not from input.
                _userProfileRepository.SaveUserProfile(new UserProfileDetailsDto()
                {  
                    UserId = response.Result.UserId,
                    DesktopAuthToken = response.Result.DesktopAuthToken
                });
                _logger.Logger.Info("Authentication saved successfully");
            }
            else
            {
                _logger.Logger.Warn("Login failed or requires additional actions");
            }

            return response;
        }

    }
}
