/*
 * Backs the user profile screen and its news alert list. Profile data is read from the local
 * repository first, and the server's tracker settings are fetched only when a required field is
 * missing; the local user id and token are kept when the result is saved. Unread alerts come from
 * the news alert service, and the list's CollectionChanged event keeps the unread count and
 * notification count bindings current. The mark-as-read methods accept either a selected id list,
 * a single id or a caller-supplied set. Server calls that require logout report it through a
 * boolean rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.NewsAlert;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Settings;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.UserProfile;

namespace Elbeto.Admin.Desktop.Avalonia.ViewModels
{
    public class UserProfileViewModel : INotifyPropertyChanged
    {
        private UserProfileDetailsDto _userProfileData;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// This is read from the static SharedTimer on every get. Bindings learn of a change only
        /// through the UpdateDetected handler in the constructor.
        /// </summary>
        public bool IsUpdateAvailable => SharedTimer.IsUpdateAvailable;

        private readonly ILoggerService _logger;

        private void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public UserProfileDetailsDto UserProfileData
        {
            get => _userProfileData;
            set
            {
                _userProfileData = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserProfileData)));
            }
        }
        /// <summary>
        /// Recomputed on each read. For example, three alerts with one marked read gives 2.
        /// </summary>
        public int NewNewsAlertCount =>NewsAlertList.Count(a => a.IsRead != true);
        // The navigation bar's dot binds this name with this view model as its DataContext.
        public int NotificationCount => NewNewsAlertCount;

        private IUserProfileService _authUserProfileService { get; set; }
        private ISettingService _settingService { get; set; }

        private IUserProfileRepository _userProfileRepository { get; set; }
        private INewsAlertService _newsAlertService { get; set; }

        /// <summary>
        /// Returns the same list instance that the select and remove methods change, so callers see
        /// those changes without a new notification.
        /// </summary>
        public IReadOnlyList<int> SelectedNewsAlertIds => _selectednewsAlertIds;
        public ObservableCollection<NewsAlertDto> NewsAlertList { get; set; } = new();

        /// <summary>
        /// Duplicates are allowed: Add appends again and Remove deletes only the first match. An id
        /// selected twice and removed once therefore stays selected.
        /// </summary>
        private List<int> _selectednewsAlertIds = new();

        public UserProfileViewModel(IUserProfileService authUserProfileService, IUserProfileRepository userProfileRepository, ILoggerService logger,INewsAlertService newsAlertService,ISettingService settingService)
        {
            _authUserProfileService = authUserProfileService;
            _userProfileRepository = userProfileRepository;
            _logger = logger;
            _newsAlertService = newsAlertService;
            _settingService = settingService;
            // Only insert, remove and clear on the collection raise these two notifications.
            // Setting IsRead on an item already in the list does not raise them.
            NewsAlertList.CollectionChanged += (_,_) =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NewNewsAlertCount)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NotificationCount)));
            };

            SharedTimer.UpdateDetected += () =>
            {
                // The handler is posted to the UI thread so the IsUpdateAvailable binding is
                // refreshed there, whichever thread raises the event.
                global::Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    Notify(nameof(IsUpdateAvailable));
                });
            };
            _logger.Logger.Info("UserProfileViewModel initialized");
        }

        public async Task<(UserProfileDetailsDto? userProfile,bool isLogoutRequired)> GetUserProfile()
        {
            _logger.Logger.Info("GetUserProfile started");

            var userProfile = _userProfileRepository.GetUserProfile();
            // Convert.ToInt64 throws on a value it cannot parse, instead of treating the id as
            // missing.
            bool hasUserId = userProfile != null
                && userProfile.TryGetValue("UserId", out var uid)
                && uid != null
                && Convert.ToInt64(uid) > 0;

            bool hasToken = userProfile != null
                && userProfile.TryGetValue("DesktopAuthToken", out var token)
                && !string.IsNullOrWhiteSpace(token?.ToString());
            // Local data is used only when the user id, token, name, email and tenancy name are
            // all present. If any one is blank, the method falls through to the server fetch.
            if (hasUserId && hasToken &&
                !string.IsNullOrWhiteSpace(Convert.ToString(userProfile.GetValueOrDefault("Name"))) &&
                !string.IsNullOrWhiteSpace(Convert.ToString(userProfile.GetValueOrDefault("EmailAddress"))) &&
                !string.IsNullOrWhiteSpace(Convert.ToString(userProfile.GetValueOrDefault("TenancyName"))))
            {
                _logger.Logger.Info("Complete user profile found locally, using local data");

                return (new UserProfileDetailsDto
                {
                    UserId = Convert.ToInt64(userProfile["UserId"]),
                    Name = Convert.ToString(userProfile["Name"]),
                    Surname = Convert.ToString(userProfile["Surname"]) ?? "N/A",
                    EmailAddress = Convert.ToString(userProfile["EmailAddress"]),
                    PhoneNumber = Convert.ToString(userProfile["PhoneNumber"]) ?? "N/A",
                    Timezone = Convert.ToString(userProfile["Timezone"]) ?? "N/A",
                    TenancyName = Convert.ToString(userProfile["TenancyName"]),
                    ShiftStartTime = Convert.ToString(userProfile["ShiftStartTime"]) ?? "N/A",
                    ShiftEndTime = Convert.ToString(userProfile["ShiftEndTime"]) ?? "N/A",
                },false);
            }

            _logger.Logger.Info("User profile incomplete, fetching missing details from server");

            var (trackerSetting, isLogoutRequired) = await _settingService.GetTrackerSettingsAsync();
            // A logout result ends the method before anything is saved.
            if(isLogoutRequired)
            {
                _logger.Logger.Warn("Logout required while fetching user profile");
                return (null, true);
            }
            if (trackerSetting != null)
            {
                // The local id and token overwrite the server's values before saving. For example,
                // local UserId 42 with a server profile that has a different id saves and returns
                // 42.
                if (hasUserId)
                {
                    trackerSetting.CurrentUserProfile.UserId = Convert.ToInt64(userProfile["UserId"]);
                }

                if (hasToken)
                {
                    trackerSetting.CurrentUserProfile.DesktopAuthToken =
                        userProfile["DesktopAuthToken"]?.ToString();
                }

                _userProfileRepository.SaveUserProfile(trackerSetting.CurrentUserProfile);

                _logger.Logger.Info("User profile updated with server data (UserId & Token preserved)");

                return (trackerSetting.CurrentUserProfile, false);
            }

            // A null profile with false tells the caller that nothing was found but logout is not
            // needed.
            return (null, false);
        }


        public void AddNewsAlert(int newsAlertId, string title, string description)
        {
            // Inserting at index 0 keeps the newest alert first, matching the descending id order
            // of GetAllNewsAlertAsync. The insert also raises both count notifications.
            NewsAlertList.Insert(0, new NewsAlertDto
            {
                Id = newsAlertId,
                Title = title,
                Description = description,
                IsRead = false
            });
        }

        /// <summary>
        /// This and RemoveNewsAlertId contain no await, so they run synchronously and return an
        /// already completed task.
        /// </summary>
        public async Task SelectNewsAlertId(int newsAlertId)
        {
            _selectednewsAlertIds.Add(newsAlertId);
        }

        public async Task RemoveNewsAlertId(int newsAlertId)
        {
            _selectednewsAlertIds.Remove(newsAlertId);
        }

        public async Task<(List<NewsAlertDto>?newsAlertList,bool isLogoutRequired)> GetAllNewsAlertAsync()
        {
            var (allAlerts, isLogoutRequired) = await _newsAlertService.GetAllNewsAlertAsync();
            if(isLogoutRequired)
            {
                _logger.Logger.Warn("Logout required while fetching news alerts");
                return (null, true);
            }    
            // A null result becomes an empty list, so callers can enumerate it without a null
            // check.
            if (allAlerts == null)
            {
                return (new List<NewsAlertDto>(),false);
            }

            // Read alerts are dropped and the rest are sorted newest id first. For example, ids 3,
            // 7 and 5 with 5 read give 7 then 3. NewsAlertList itself is not changed here.
            return (allAlerts
                .Where(a => a.IsRead != true)
                .OrderByDescending(a => a.Id)
                .ToList(),false);
        }

        public string GetAppLogo()
        {
            var userProfile = _userProfileRepository.GetUserProfile();
            string logo=null;
            // With an empty profile the method returns null. Otherwise the stored AppLogo value is
            // returned.
            if (userProfile.Count() > 0)
            {
                logo = Convert.ToString(userProfile["AppLogo"]);
            }
            return logo;
            
        }

        /// <summary>
        /// Returns true only when logout is required. Otherwise it saves whatever profile the
        /// service returned, and GetAppLogo reads it from the repository afterwards.
        /// </summary>
        public async Task<bool> UpdateAppLogo()
        {
            var (userProfile,IsLogoutRequired) =  await _authUserProfileService.GetUserProfileAsync();
            if (IsLogoutRequired)
                return true;
            _userProfileRepository.SaveUserProfile(userProfile);
            return false;
        }

        public async Task<bool> MarkSelectedNewsAlertsAsReadAsync()
        {
            // With nothing selected, it returns false without calling the server.
            if (_selectednewsAlertIds.Count == 0)
                return false;
            // Convert to long for API
            var alertIds = _selectednewsAlertIds.Select(id => (long)id).ToList();

            // Call API
            var success = await _newsAlertService.MarkAlertsAsReadAsync(alertIds);

            // The selection is cleared only on success, so a failed call can be retried with the
            // same ids. NewsAlertList is left unchanged either way.
            if (success)
            {
                // Clear selection after successful update
                _selectednewsAlertIds.Clear();
                
            }

            return success;
        }
        /// <summary>
        /// Neither the local list nor the selection is changed, so the caller must update the
        /// display.
        /// </summary>
        public async Task<bool>  MarkNewsAlertAsReadAsync(int alertId)
        {
            // Convert to long for API
            List<long> alertIds = new List<long>() { alertId }; 

            // Call API
            return await _newsAlertService.MarkAlertsAsReadAsync(alertIds);
        }
        public async Task<bool> MarkAllNewsAlertsAsReadAsync(IEnumerable<int> alertIds)
        {
            // Convert to long for backend
            var longAlertIds = alertIds.Select(id => (long)id).ToList();

            // An empty input returns false before any server call.
            if (longAlertIds.Count == 0)
                return false;

            // MAIN API CALL
            bool success = await _newsAlertService.MarkAlertsAsReadAsync(longAlertIds);

            // ToList takes a snapshot before flagging each alert. Clear then raises
            // CollectionChanged, which brings both counts to zero; the selection list is not
            // cleared.
            if (success)
            {
                // Mark all local alerts as read
                foreach (var alert in NewsAlertList.ToList())
                {
                    alert.IsRead = true;
                }

                // Clear the list
                NewsAlertList.Clear();
            }

            return success;
        }
    }
}
