/*
 * Refreshes the stored user profile from the server once a day. An unauthorized reply logs the
 * user out and stops. Otherwise the server profile is saved after the local UserId and
 * DesktopAuthToken are copied into it, so those local values survive the overwrite.
 */
using Microsoft.Extensions.Hosting;
using System;
using System.Threading;
using System.Threading.Tasks;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Base.Services;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.UserProfile;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Desktop.Avalonia.BackgroundServices
{
    public class UserProfileBGService : BackgroundService
    {
        private readonly IUserProfileService _userProfileService;
        private readonly IUserProfileRepository _userProfileRepository;
        private readonly MainWindowViewModel _mainWindowViewModel;

        public UserProfileBGService(IUserProfileService userProfileService, IUserProfileRepository userProfileRepository, MainWindowViewModel mainWindowViewModel)
        {
            _userProfileRepository = userProfileRepository;
            _userProfileService = userProfileService;
            _mainWindowViewModel = mainWindowViewModel;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            using var timer = new PeriodicTimer(TimeSpan.FromHours(24));

            while (await timer.WaitForNextTickAsync(stoppingToken))
            {
                // A failed sync is logged and the next day's tick still comes.
                try { await SyncUserProfile(); }
                catch (Exception ex) { LoggerService.LogToDesktopAuditFile("User profile sync failed", ex); }
            }
        }

        private async Task SyncUserProfile()
        {
            // A stored user id of 0 skips the refresh.
            if (_userProfileRepository.GetUserId() == 0)
            {
                return;
            }
            if (await InternetCheckerHelper.CheckFullInternetConnectionAsync())
            {
                (var profile, bool isUnauthorize) = await _userProfileService.GetUserProfileAsync();
                if (isUnauthorize)
                {
                    _mainWindowViewModel.Logout();
                    return;
                }
                if (profile != null)
                {
                    var localProfile = _userProfileRepository.GetUserProfile();

                    if (localProfile != null)
                    {
                        // Convert.ToInt64 accepts the stored value whether it is boxed as a number
                        // or held as a numeric string, for example "42" becomes 42.
                        if (localProfile.TryGetValue("UserId", out var userId))
                        {
                            profile.UserId = Convert.ToInt64(userId);
                        }
                        // A null stored value sets the token to null. A missing key leaves the
                        // server's value in place.
                        if (localProfile.TryGetValue("DesktopAuthToken", out var desktopAuthToken))
                        {
                            profile.DesktopAuthToken = desktopAuthToken?.ToString();
                        }
                    }
                    // Runs even when no local profile exists, in which case the server's id and
                    // token are saved unchanged.
                    _userProfileRepository.SaveUserProfile(profile);
                }
            }
        }
    }
}
