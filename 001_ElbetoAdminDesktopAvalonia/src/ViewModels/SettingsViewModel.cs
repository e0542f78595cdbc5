/*
 * Keeps the tracker settings in a local store in step with the server and exposes the current copy
 * for binding. Reads use the local store first and fall back to a server sync. A sync replaces the
 * stored settings and also saves the permissions and user profile carried inside them. A push that
 * lists user ids can trigger the same sync for the current user and then shows a success message.
 * A force-logout answer logs the user out through the main window view model and yields null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia.Threading;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Enums;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Enums;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Authentication;
using static Elbeto.Admin.Desktop.Avalonia.Helpers.DialogHelper;
using Elbeto.Admin.DesktopLite.CrossPlatform.Helper;
using Microsoft.Extensions.Configuration;

namespace Elbeto.Admin.Desktop.Avalonia.ViewModels
{
    public class SettingsViewModel : INotifyPropertyChanged
    {
        private IAuthService _authService { get; set; }
        private IDesktopAuthenticationRepository _desktopAuthenticationRepository;

        private ISettingRepository _settingRepository { get; set; }
        private readonly IPermissionRepository _permissionRepository;
        private readonly IUserProfileRepository _userProfileRepository;
        private readonly ILoggerService _logger;
        private readonly MainWindowViewModel _mainWindowViewModel;

        public SettingsViewModel(
            IAuthService authService,
            ISettingRepository settingRepository,
            ILoggerService logger,
            MainWindowViewModel mainWindowViewModel,
            IDesktopAuthenticationRepository desktopAuthenticationRepository,
            IPermissionRepository permissionRepository,
            IUserProfileRepository userProfileRepository)
        {
            _authService = authService;
            _settingRepository = settingRepository;
            _logger = logger;
            _mainWindowViewModel = mainWindowViewModel;
            _desktopAuthenticationRepository = desktopAuthenticationRepository;
            _logger.Logger.Info("SettingsViewModel initialized");
            _permissionRepository = permissionRepository;
            _userProfileRepository = userProfileRepository;
        }

        private TrackerSettingsDto _trackerSettings;

        public TrackerSettingsDto TrackerSettings
        {
            get => _trackerSettings;
            // Raises PropertyChanged only when a different instance is assigned, so mutating the
            // current object and assigning it again raises nothing.
            private set
            {
                if (_trackerSettings != value)
                {
                    _trackerSettings = value;
                    OnPropertyChanged(nameof(TrackerSettings));
                }
            }
        }

        /// <summary>
        /// The local store wins when it has settings, and the server is asked only when it returns
        /// null. If that sync also fails or forces logout, TrackerSettings becomes null and null is
        /// returned.
        /// </summary>
        public async Task<TrackerSettingsDto> GetTrackerSettings()
        {
            _logger.Logger.Info("Fetching tracker settings from local DB");

            var localSettings = _settingRepository.GetSettings();

            if (localSettings == null)
            {
                localSettings = await SyncTrackerSettings();
            }

            TrackerSettings = localSettings;
            return localSettings;
        }

        /// <summary>
        /// Returns the saved settings, or null on force logout or when the server returns nothing.
        /// In both null cases the local store is left untouched.
        /// </summary>
        public async Task<TrackerSettingsDto> SyncTrackerSettings()
        {
            _logger.Logger.Info("Syncing settings from server");

            var (serverSettings, isForceLogout) = await _authService.GetTrackerSettingsAsync();

            if (isForceLogout)
            {
                _mainWindowViewModel.Logout();
                return null;
            }

            if (serverSettings != null)
            {
                _logger.Logger.Info("Server settings received — clearing old DB settings");
                // Clearing happens only once a server copy is in hand, so a failed sync never
                // empties the local store.
                _settingRepository.ClearSettings();

                // Stamps the sync moment in local time as day, abbreviated month, year and 12-hour
                // clock with AM/PM, and saves it with the settings.
                serverSettings.LastSyncTime = DateTime.Now.ToString("dd MMM yyyy, h:mm tt");
                _settingRepository.SaveSettings(serverSettings);

                // Permissions and profile are written only when present, so a response without
                // them leaves the previously stored ones in place.
                if (serverSettings.GrantedPermissions != null)
                {
                    _permissionRepository.SavePermissions(serverSettings.GrantedPermissions);
                    _logger.Logger.Info("Permissions saved to local DB");
                }
                if (serverSettings.CurrentUserProfile != null)
                {
                    _userProfileRepository.SaveUserProfile(serverSettings.CurrentUserProfile);
                    _logger.Logger.Info("UserProfile saved to local DB");
                }
                

                TrackerSettings = serverSettings;
                _logger.Logger.Info("New tracker settings saved to local DB");

                return serverSettings;
            }

            _logger.Logger.Warn("Failed to retrieve settings from server");
            return null;
        }

        /// <summary>
        /// Ignores pushes that do not list the current user id held in SharedTimer. Otherwise it
        /// runs a full sync and, only if that returns settings, queues the success message on the
        /// UI thread.
        /// </summary>
        public async Task SyncSettingsFromSignalRAsync(List<long> userIdList)
        {

            var currentUserId = SharedTimer.userId;
            if (!userIdList.Contains(currentUserId))
            {
                return;
            }

            _logger.Logger.Info("SignalR → Settings sync triggered");

            var settingsResult = await SyncTrackerSettings();

            if (settingsResult != null)
            {
                _logger.Logger.Info("Settings synced & saved via SignalR");
                await Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    _ = Dispatcher.UIThread.InvokeAsync(() => DisplayMessage(title: "Settings Sync", message: "Tracker Settings Synced Successfully", messageType: MessageTypeEnum.Success));
                });
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
