/*
 * Reports this machine's system configuration to the server for the stored user and records when
 * the last successful report happened. SendUserSystemConfigurationToServer reads the user id from
 * the profile store, hands it to the configuration service, and returns the formatted sync time or
 * an empty string. GetUserSystemInfo only collects the local machine details and does not send
 * them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Elbeto.Admin.Base;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Base.Services;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using Elbeto.Admin.Desktop.Avalonia.Models.SystemConfiguration;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;
using Elbeto.Admin.DesktopLite.CrossPlatform.Helper;

namespace Elbeto.Admin.Desktop.Avalonia.ViewModels
{
    public class SystemConfigurationViewModel : INotifyPropertyChanged
    {
        private readonly SystemConfigurationService _systemConfigurationService;
        private readonly ILoggerService _logger;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private IUserProfileRepository _userProfileRepository;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public SystemConfigurationViewModel( SystemConfigurationService systemConfigurationService , ILoggerService logger , MainWindowViewModel mainWindowViewModel , IUserProfileRepository userProfileRepository)
        {
            _systemConfigurationService = systemConfigurationService;
            _logger = logger;
            _mainWindowViewModel = mainWindowViewModel;
            _logger.Logger.Info("SystemConfigurationViewModel initialized");
            _userProfileRepository = userProfileRepository;
        }
        private SystemConfigurationModel _systemConfiguration;

        public SystemConfigurationModel SystemConfiguration
        {
            get => _systemConfiguration;
            private set
            {
                if (_systemConfiguration != value)
                {
                    _systemConfiguration = value;
                    OnPropertyChanged(nameof(SystemConfiguration));
                }
            }
        }

        /// <summary>
        /// Returns the sync time text on success and an empty string on failure, so callers tell
        /// the two apart by emptiness.
        /// </summary>
        public async Task<string> SendUserSystemConfigurationToServer()
        {
            _logger.Logger.Info("Preparing to send system configuration");

            var userId = _userProfileRepository.GetUserId();
            _logger.Logger.Info($"System config sending for UserId={userId}");

            var (isSentSuccessfully, isForceLogout) = await _systemConfigurationService.SendUserSystemInfoToServerAsync(userId);
            // A force-logout answer logs the user out but does not return early, so the success
            // check below still runs on the same result.
            if (isForceLogout) { _mainWindowViewModel.Logout(); }

            if (isSentSuccessfully)
            {
                // The model is created on the first successful send only, which raises
                // PropertyChanged once. Later sends reuse it and only overwrite LastSyncTime, so
                // no change notification is raised for them.
                SystemConfiguration ??= new SystemConfigurationModel();

                SystemConfiguration.LastSyncTime = DateTime.Now.ToString("dd MMM yyyy, h:mm tt");
                return SystemConfiguration.LastSyncTime;
            }

            _logger.Logger.Warn("Failed to send system configuration");
            return string.Empty;
        }

        /// <summary>
        /// Reads the machine details synchronously through SystemInformationHelper. Nothing is
        /// awaited and nothing is sent to the server here.
        /// </summary>
        public async Task<UserSystemInfoDesktopDTO> GetUserSystemInfo()
        {
            _logger.Logger.Info("Retrieving system configuration data");
            return Elbeto.Admin.Base.Helper.SystemInformation.SystemInformationHelper.GetSystemInfo();
        }

    }
}
