/*
 * Once a day, replaces the locally stored tracker settings with the server's copy. From the same
 * response it also stores the granted permissions and the current user profile when they are
 * present. The timer loop awaits SyncSettings and logs its failure, and the first run comes a
 * day after the host starts.
 */
using Microsoft.Extensions.Hosting;
using System;
using System.Threading;
using System.Threading.Tasks;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Base.Services;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Settings;

namespace Elbeto.Admin.Desktop.Avalonia.BackgroundServices
{
    public class SettingBGService : BackgroundService
    {
        private ISettingRepository _settingRepository;
        private IPermissionRepository _permissionRepository;
        private IUserProfileRepository _userProfileRepository;
        private readonly ISettingService _settingService;

        public SettingBGService(ISettingRepository settingRepository, ISettingService settingService, IUserProfileRepository userProfileRepository, IPermissionRepository permissionRepository )
        {
            _settingRepository = settingRepository;
            _settingService = settingService;
            _userProfileRepository = userProfileRepository;
            _permissionRepository = permissionRepository;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            using var timer = new PeriodicTimer(TimeSpan.FromHours(24));
            try
            {
                // The token ends the wait on shutdown with an OperationCanceledException, which
                // passes through the catch below.
                while (await timer.WaitForNextTickAsync(stoppingToken))
                {
                    try { await SyncSettings(); }
                    catch (Exception ex) { LoggerService.LogToDesktopAuditFile("Settings sync failed", ex); }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Does nothing when the stored user id is 0 or the internet check fails.
        /// </summary>
        private async Task SyncSettings()
        {
            if (_userProfileRepository.GetUserId() == 0)
            {
                return;
            }

            if (await InternetCheckerHelper.CheckFullInternetConnectionAsync())
            {
                var (trackerSettings, isUnauthorize) = await _settingService.GetTrackerSettingsAsync();
                // A null settings object leaves all local settings, permissions and profile data
                // as they were.
                if (trackerSettings != null)
                {
                    // Clearing first removes entries that the new settings no longer contain.
                    _settingRepository.ClearSettings();
                    // Stamped with local time; DateTime.ToString uses the current culture's
                    // format.
                    trackerSettings.LastSyncTime = DateTime.Now.ToString();
                    _settingRepository.SaveSettings(trackerSettings);
                    // Permissions and profile are replaced only when the response carries them;
                    // otherwise the stored copies stay.
                    if (trackerSettings.GrantedPermissions is not null)
                    {
                        _permissionRepository.SavePermissions(trackerSettings.GrantedPermissions);
                    }
                    if (trackerSettings.CurrentUserProfile is not null)
                    {
                        _userProfileRepository.SaveUserProfile(trackerSettings.CurrentUserProfile);
                    }
                }
            }
        }
    }
}
