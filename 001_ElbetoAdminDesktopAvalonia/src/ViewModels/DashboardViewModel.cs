using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Enums;

namespace Elbeto.Admin.Desktop.Avalonia.ViewModels
{
    public class DashboardViewModel : INotifyPropertyChanged
    {
        private readonly Services.APIService.Projects.IProjectService _projectService;
        private readonly Repository.IRepository.IProjectRepository _projectRepository;
        public string ActivityText { get; set; }
        public bool HasScreenshot => Screenshots.Count > 0;
        public bool ShowNoScreenshot => Screenshots.Count == 0;
        public string NoScreenshotMessage => "No snapshots yet";
        public string ScreenshotCountText => $"{Screenshots.Count} of 5";


        public event PropertyChangedEventHandler PropertyChanged;


        #region News Alerts
        public bool HasNewsAlerts => NewsAlertList?.Any() == true;
        public bool IsNewsAlertEmpty => !HasNewsAlerts; 
        #endregion

        #region Show Last Sync Time 
        public string LastSyncTimeText
        {
            get
            {
                if (_lastSyncTime == null) 
                    return $"Last sync: N/A"; 
                    var now = DateTime.Now; 
                var diff = now - _lastSyncTime.Value; 
                if (diff.TotalSeconds < 1) 
                    return "Last sync: just now"; 
                if (diff.TotalMinutes < 1) 
                    return $"Last sync: {diff.Seconds} sec ago"; 
                if (diff.TotalHours < 1) 
                    return $"Last sync: {diff.Minutes} min {diff.Seconds} sec ago"; 
                if (diff.TotalDays < 1) 
                    return $"Last sync: {diff.Hours} hr {diff.Minutes} min ago"; 
                return $"Last sync: {_lastSyncTime:dd MMM yyyy, hh:mm tt}";
            }
        }
        public bool IsActivityChanged; 
        private bool isSync;
        #endregion

        #region Activity Input Box
        public string Activity 
        { 
            get => _activity; 
            set 
            { 
                if (_activity == value) 
                    return; 
                _activity = value; 
                Helpers.SharedTimer.Activity = value;
                ActivityText = Helpers.SharedTimer.Activity; 
                if (isInitialized && Helpers.SharedTimer.IsStart) 
                    IsActivityChanged = true; 
                OnPropertyChanged(nameof(Activity)); 
            } 
        } 

        #endregion

        #region Projects
        private Base.Dtos.ProjectDetailsDto _selectedProject { get; set; }
        public Base.Dtos.ProjectDetailsDto SelectedProject 
        { 
            get => _selectedProject;
            set
            {
                if(_selectedProject == value)
                    return;
                var projectChanged = _selectedProject != null && value != null && _selectedProject.Id != value.Id;
                _selectedProject = value;
                _savedProjectId = value?.Id ?? _savedProjectId;
                Helpers.SharedTimer.ProjectId = value?.Id;
                if (string.IsNullOrEmpty(Activity))
                {
                    Activity = value != null ? "Working on " + value.Name : "Working on Default";
                }
                // Track via Activity Input Box
                if (Helpers.SharedTimer.IsStart && !isSync)
                {
                    if (projectChanged)
                    {
                        IsActivityChanged = true;
                    }
                }        
                OnPropertyChanged(nameof(SelectedProject)); 
            }
        }
        public ObservableCollection<Base.Dtos.ProjectDetailsDto> Projects { get; } = new ObservableCollection<Base.Dtos.ProjectDetailsDto>();
        public ObservableCollection<Base.Dtos.NewsAlertDto> NewsAlertList { get; } = new ObservableCollection<Base.Dtos.NewsAlertDto>();
        #endregion
      
        public Bitmap LatestScreenshot
        {
            get => _latestScreenshot;
            set
            {
                _latestScreenshot = value;
                OnPropertyChanged(nameof(LatestScreenshot));
                OnPropertyChanged(nameof(HasScreenshot));
                OnPropertyChanged(nameof(ShowNoScreenshot));
            }
        }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (Screenshots.Count == 0)
                {
                    _selectedIndex = -1;
                    LatestScreenshot = null;
                    return;
                }

                if (value < 0 || value >= Screenshots.Count)
                    return;

                _selectedIndex = value;

                // Update UI

                LatestScreenshot = Screenshots[value].Bitmap;
                LatestScreenshotTime = Screenshots[value].Timestamp;
                OnPropertyChanged(nameof(Dot0Color));
                OnPropertyChanged(nameof(Dot1Color));
                OnPropertyChanged(nameof(Dot2Color));
                OnPropertyChanged(nameof(Dot3Color));
                OnPropertyChanged(nameof(Dot4Color));
            }
        }


        public DateTime? LatestScreenshotTime
        {
            get => _latestScreenshotTime;
            set
            {
                _latestScreenshotTime = value;
                OnPropertyChanged(nameof(LatestScreenshotTime));
                OnPropertyChanged(nameof(LatestScreenshotTimeString));
            }
        }

        public bool IsTracking
        {
            get => _isTracking;
            set
            {
                if (_isTracking == value)
                    return;

                _isTracking = value;
                OnPropertyChanged(nameof(IsTracking));
                OnPropertyChanged(nameof(StartStopToolTip));
            }
        }

        public string StartStopToolTip => IsTracking ? "Stop Tracking" : "Start Tracking";


        public string LatestScreenshotTimeString => LatestScreenshotTime?.ToString("dd MMM yyyy, hh':'mm tt") ?? string.Empty;

        public ObservableCollection<(Bitmap Bitmap, DateTime Timestamp)> Screenshots { get; } = new();

        public string Dot0Color => SelectedIndex == 0 ? "#0078D4" : "#CCC";
        public string Dot1Color => SelectedIndex == 1 ? "#0078D4" : "#CCC";
        public string Dot2Color => SelectedIndex == 2 ? "#0078D4" : "#CCC";
        public string Dot3Color => SelectedIndex == 3 ? "#0078D4" : "#CCC";
        public string Dot4Color => SelectedIndex == 4 ? "#0078D4" : "#CCC";

        // To show dots only when screenshots exist
        public bool Dot0 => Screenshots.Count > 0;
        public bool Dot1 => Screenshots.Count > 1;
        public bool Dot2 => Screenshots.Count > 2;
        public bool Dot3 => Screenshots.Count > 3;
        public bool Dot4 => Screenshots.Count > 4;

       
        #region Selected Option Logs
        public string CurrentModeText
        {
            get
            {
                return Helpers.SharedTimer.CurrentAppMode switch
                {
                    LogForEnum.Working => Common.DesktopTrackerVariable.WorkingMode,
                    LogForEnum.Private => Common.DesktopTrackerVariable.PrivateMode,
                    LogForEnum.Meeting => Common.DesktopTrackerVariable.MeetingMode,
                    _ => Common.DesktopTrackerVariable.WorkingMode
                };
            }
        }
        #endregion

        public DateTime ActivityTrackedTime 
        {
            get => _activityTrackedTime;
            set 
            {
                if(_activityTrackedTime == value)
                {
                    return;
                }

                _activityTrackedTime = value;
                OnPropertyChanged(nameof(ActivityTrackedTimeText));
            }
        }
        public string ActivityTrackedTimeText => ActivityTrackedTime.ToString("HH:mm:ss");

        public TimeSpan TotalTrackedTime
        {
            get => _totalTrackedTime; 
            set 
            {
                if(_totalTrackedTime != value)
                {
                    _totalTrackedTime = value;
                    OnPropertyChanged(nameof(TotalTrackedTimeText));
                }
            }
        }
        public string TotalTrackedTimeText => TotalTrackedTime.ToString(@"hh\:mm\:ss");

        public event EventHandler TotalTrackedTimeUpdated;

        public int NewNewsAlertCount => NewsAlertList.Count(a => !(a.IsRead ?? false));

        private PeriodicTimer _trackedTimeTimer;
        private readonly Repository.IRepository.ITrackerRepository _trackerRepository;
        private readonly Services.APIService.Loggers.ILoggerService _logger;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly UserAttentivenessViewModel _userAttentivenessViewModel;

        private Base.Dtos.TrackerSettingsDto? _trackerSettings;
        private Services.APIService.TrackerLog.ITrackerLogService _trackerLogService;
        public bool isInitialized;
        private bool _isIdleNow = false;  // Track current idle state
        private readonly SettingsViewModel _SettingsViewModel;
        private static int? _savedProjectId = null;
        private Repository.IRepository.IUserProfileRepository _userProfileRepository;
        private DispatcherTimer _lastSyncTimer;
        private bool isTrackerAutoStarted = false;
        // Attentiveness Check
        private DateTime _lastAttentivenessCheck = DateTime.MinValue;
        private static readonly TimeSpan AttentivenessCheckInterval = TimeSpan.FromSeconds(20);

        public DashboardViewModel(Services.APIService.Projects.IProjectService projectService, Repository.IRepository.IProjectRepository projectRepository, Services.APIService.Loggers.ILoggerService logger, MainWindowViewModel mainWindowViewModel, Repository.IRepository.ITrackerRepository trackerRepository, SettingsViewModel settingsViewModel , Services.APIService.TrackerLog.ITrackerLogService trackerLogService, Repository.IRepository.IUserProfileRepository userProfileRepository, UserAttentivenessViewModel userAttentivenessViewModel)
        {
            _projectService = projectService;
            _projectRepository = projectRepository;
            _logger = logger;
            _mainWindowViewModel = mainWindowViewModel;
            _userAttentivenessViewModel = userAttentivenessViewModel;
            _logger.Logger.Info("DashboardViewModel initialized");
            _trackerRepository = trackerRepository;
            _SettingsViewModel = settingsViewModel;
            Helpers.SharedTimer.TrackerStateChanged += OnTrackerStateChanged;


            Screenshots.CollectionChanged += (_, __) =>
            {
                OnPropertyChanged(nameof(HasScreenshot));
                OnPropertyChanged(nameof(ShowNoScreenshot));
                OnPropertyChanged(nameof(ScreenshotCountText));
                OnPropertyChanged(nameof(Dot0));
                OnPropertyChanged(nameof(Dot1));
                OnPropertyChanged(nameof(Dot2));
                OnPropertyChanged(nameof(Dot3));
                OnPropertyChanged(nameof(Dot4));
            };

            Helpers.SharedTimer.LatestImageChanged += OnLatestImageChanged;
            // After a logout the next user starts from his own default activity and tenant settings.
            Helpers.SharedTimer.SessionReset += () =>
            {
                _activity = null;
                ActivityText = null;
                _selectedProject = null;
                _trackerSettings = null;
                _savedProjectId = null;
                isTrackerAutoStarted = false;
            };
            _trackerLogService = trackerLogService;
            _userProfileRepository = userProfileRepository;

            LoadProjects();
            LoadTrackerSettingsAsync();
            LoadLastSyncTime();
            StartLastSyncTimer();

            NewsAlertList.CollectionChanged += (_, __) =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NewNewsAlertCount)));
            };
        }


        protected void OnPropertyChanged(string propertyName)
        {
            _logger.Logger.Info($"Property changed: {propertyName}");
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        #region Projects
        public async Task LoadProjects()
        {
            _logger.Logger.Info("Loading projects...");
           var projects = await LoadProjectsAsync();

            if (projects == null)
            {
                _logger.Logger.Warn("No project data returned");
                return;
            }

            Projects.Clear();
            foreach (var project in projects)
            {
                Projects.Add(project);
            }

            _logger.Logger.Info($"Loaded {Projects.Count} projects");
            OnPropertyChanged(nameof(Projects));


            if (_savedProjectId.HasValue)
            {
                SelectedProject = Projects.FirstOrDefault(x => x.Id == _savedProjectId.Value) 
                                  ?? Projects.FirstOrDefault();
            }
            else
            {
                SelectedProject = Projects.FirstOrDefault();
            }
        }
        private async Task<List<ProjectDetailsDto>> LoadProjectsAsync()
        {
            _logger.Logger.Info("Attempting to load projects from local DB");
            var localData = _projectRepository.GetAllProjects();

            if (localData != null && localData.Count > 0)
            {
                _logger.Logger.Info($"Found {localData.Count} local projects");

                var projects = new List<ProjectDetailsDto>();
                foreach (var p in localData)
                {
                    projects.Add(new ProjectDetailsDto
                    {
                        Id = Convert.ToInt32(p["ProjectId"]),
                        Name = p["Name"]?.ToString(),
                        Description = p["Description"]?.ToString(),
                        StartDate = !string.IsNullOrEmpty(p["StartDate"]?.ToString())
                            ? DateTime.Parse(p["StartDate"].ToString())
                            : null,
                        EndDate = !string.IsNullOrEmpty(p["EndDate"]?.ToString())
                            ? DateTime.Parse(p["EndDate"].ToString())
                            : null,
                        TotalTime = p["TotalTime"] != null ? Convert.ToDouble(p["TotalTime"]) : 0, 
                        Status = p["Status"]?.ToString()
                    });
                }

                return projects;
            }

            _logger.Logger.Warn("No local data — fetching from server");
            var (serverProjects, isUnAuthorized) = await _projectService.GetProjectsFromServer();

            if(isUnAuthorized)
            {
                _mainWindowViewModel.Logout();
            }

            if (serverProjects == null)
            {
                _logger.Logger.Error("Server returned null");
                return null;
            }
            
            _logger.Logger.Info($"Fetched {serverProjects.Count} projects from server");

            _projectRepository.Truncate();

            foreach (var project in serverProjects)
            {
                var projectData = new Dictionary<string, object>
                {
                    {"ProjectId", project.Id},
                    {"Name", project.Name},
                    {"Description", project.Description},
                    {"StartDate", project.StartDate?.ToString("o")}, 
                    {"EndDate", project.EndDate?.ToString("o")},    
                    {"TotalTime", project.TotalTime},
                    {"Status", project.Status},
                };


                _projectRepository.AddOrUpdateProject(projectData);
            }

            _logger.Logger.Info("Server projects saved to local DB");
            return serverProjects;
        }
        #endregion
        public async Task StartTrackedTimer(bool isStart = false)
        {
            if (_trackedTimeTimer != null)
            {
                return;
            }

            _trackedTimeTimer = new PeriodicTimer(TimeSpan.FromSeconds(1));
            try
            {        
                while (await _trackedTimeTimer.WaitForNextTickAsync())
                {
                    ActivityTrackedTime = ActivityTrackedTime.AddSeconds(1);

                    if (Helpers.SharedTimer.IsStart)
                    {
                        if (IsActivityChanged) 
                        { 
                            ActivityTrackedTime = DateTime.Now.Date; // Reset time
                            await Helpers.SharedTimer.Stop(Helpers.SharedTimer.CurrentAppMode); 
                            await Helpers.SharedTimer.Start(Helpers.SharedTimer.CurrentAppMode); 
                            IsActivityChanged = false;
                        }

                        TotalTrackedTime += TimeSpan.FromSeconds(1);                       
                        TotalTrackedTimeUpdated?.Invoke(this, EventArgs.Empty);
                                          
                        // Store TotalTrackedTime into DB
                        _trackerRepository.AddOrUpdateTrackedTime(DateTime.Now, TimeSpan.FromSeconds(1));
                        await CheckSystemIdle();
                        // Show confirmation popup logic...
                        if (await CanShowActivityPopupAsync())
                        {
                            Helpers.SharedTimer.IsActivityPopupOpen = true;
                            _mainWindowViewModel.ShowActivityPopUp();
                            
                        }


                        // User Attentiveness Check Logic - Check every AttentivenessCheckInterval
                        var now = DateTime.Now;
                        if (now - _lastAttentivenessCheck >= AttentivenessCheckInterval)
                        {
                            _lastAttentivenessCheck = now;
                            if (Helpers.SharedTimer.ShouldShowUserAttentivenessPopup())
                            {
                                // Show user attentiveness popup
                                await Dispatcher.UIThread.InvokeAsync(() =>
                                {
                                    // Don't wait for the popup to close - let it run in background
                                    UserAttentivenessView.ShowPopup(_userAttentivenessViewModel);
                                });
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Logger.Warn("Tracker canceled");
                StopTrackerTimer();
            }
        }
        private async Task<bool> CanShowActivityPopupAsync()
        {
            if (_trackerSettings == null)
                return false;

            if (_trackerSettings.ActivityPopupTime <= 0) 
                return false;
            // First-time run after login set last Activity Popup time
            if (Helpers.SharedTimer.LastActivityPopupShown == null && Helpers.SharedTimer.IsStart)
            {
                Helpers.SharedTimer.LastActivityPopupShown = DateTime.UtcNow;
                return false;
            }
            // Don't show if popup is already open
            if (Helpers.SharedTimer.IsActivityPopupOpen) 
                return false; // Don't show if popup is open

            int popupInterval = _trackerSettings?.ActivityPopupTime > 0 ? (int)_trackerSettings?.ActivityPopupTime : 30;
            TimeSpan timeSpan;
            if (Common.Miscellaneous.GetBaseUrl().Contains("localhost", StringComparison.OrdinalIgnoreCase))
            {
                timeSpan = TimeSpan.FromSeconds(popupInterval);
                _logger.Logger.Info($"Tracker interval set to {popupInterval} seconds");
            }

            else
            {
                timeSpan = TimeSpan.FromMinutes(popupInterval);
                _logger.Logger.Info($"Tracker interval set to {popupInterval} minutes");
            }

            return (DateTime.UtcNow - Helpers.SharedTimer.LastActivityPopupShown.Value >= timeSpan);
        }

        public async Task LoadTrackerSettingsAsync()
        {
            _trackerSettings = await _SettingsViewModel.GetTrackerSettings();
            Helpers.SharedTimer._trackerSettings = _trackerSettings;
            // Initialize or generate random times for user attentiveness
            if (_trackerSettings?.UserAttentivenessSettings?.IsUserAttentivenessEnabled == true)
            {
                // First try loading from database
                var savedTimeSlots = _trackerRepository.GetUserAttentivenessTimeSlots();
                if (savedTimeSlots != null && savedTimeSlots.Any())
                {
                    Helpers.SharedTimer.RandomTimeSlots = savedTimeSlots;
                }
                // If no slots for today, generate new user slots and save them to database
                else 
                {
                    if(Helpers.SharedTimer.userId > 0)
                        Helpers.SharedTimer.GetRandomTimePerSlot();
                    
                    if (Helpers.SharedTimer.RandomTimeSlots.Any())
                    {
                        _trackerRepository.SaveUserAttentivenessTimeSlots(Helpers.SharedTimer.RandomTimeSlots);
                    }
                }
                
            }
        }

        bool showIdlePopUp;
        private async Task CheckSystemIdle()
        {
            if (_trackerSettings == null)
            {
                await LoadTrackerSettingsAsync();
            }
            bool idle = DesktopLite.CrossPlatform.Helper.IdleTimeDetectionHelper.CheckSystemIsIdle( _trackerSettings, Helpers.SharedTimer.CurrentAppMode);

            // Detect transition: Active - Idle
            if (!_isIdleNow & idle)
            {
                await Helpers.SharedTimer.Stop(Helpers.SharedTimer.GetLogforEnumForStopTimer());
                _isIdleNow = true;
                
                await _mainWindowViewModel.ShowIdlePopUp();

                await Helpers.SharedTimer.Start(DesktopLite.CrossPlatform.Helper.IdleTimeDetectionHelper.GetIdleEnum(Helpers.SharedTimer.CurrentAppMode));
            }
            // Detect transition: Idle - Active
            if (_isIdleNow && !DesktopLite.CrossPlatform.Helper.IdleTimeDetectionHelper.IsIdle)
            {
                _isIdleNow = false;
                await Helpers.SharedTimer.Stop(DesktopLite.CrossPlatform.Helper.IdleTimeDetectionHelper.GetIdleEnum(Helpers.SharedTimer.CurrentAppMode));
                await Helpers.SharedTimer.Start(Helpers.SharedTimer.CurrentAppMode);
            }
        }       

        public TimeSpan LoadTrackedTime()
        {
            TotalTrackedTime = _trackerRepository.GetTrackedTimeForToday();
            return TotalTrackedTime;
        }

        public async Task StopTrackerTimer()
        {

            _logger.Logger.Info("Stopping tracker");


            _trackedTimeTimer?.Dispose();
            _trackedTimeTimer = null;
        }


        public async void syncTrackerDashboard()
        {
            var userId = _userProfileRepository.GetUserId();
            if (!await Base.Helper.InternetCheckerHelper.CheckFullInternetConnectionAsync())
            {
                return;
            }

            var UserId = _userProfileRepository.GetUserId();


            // Store previously selected project until server refresh finishes
            var previouslySelectedProject = SelectedProject;

            var isSuccess = await _trackerLogService.SendTrackerLogDataToServerAsync(UserId); 
            if (isSuccess)
            { 
                var now = DateTime.UtcNow; 
                _trackerRepository.InsertOrUpdateLastLogsSyncTime(now); 
                _lastSyncTime = now.ToLocalTime(); 
                OnPropertyChanged(nameof(LastSyncTimeText)); 
            } 
            else
            {
                _ = Dispatcher.UIThread.InvokeAsync(() => Helpers.DialogHelper.DisplayMessage(Common.DesktopTrackerMessage.NoPendingDataToSync, Common.DesktopTrackerMessage.NoDataFound, Enums.MessageTypeEnum.Information, 100));
            }
           
            
            try
            {
                isSync = true;
                // Try to restore previously selected project
                if (previouslySelectedProject != null &&
                    Projects.Any(p => p.Id == previouslySelectedProject.Id))
                {
                    SelectedProject = Projects.First(p => p.Id == previouslySelectedProject.Id);
                    return;
                }

                // If not found → fall back to first project
                if (Projects.Any())
                {
                    SelectedProject = Projects.First();
                }
            }
            finally
            {
                isSync = false; 
            }
        }

        #region Show Last Sync Time 
        private DateTime? _lastSyncTime; 
        private string _activity; 
        private Bitmap _latestScreenshot; 
        private int _selectedIndex; 
        private DateTime? _latestScreenshotTime; 
        private bool _isTracking; 
        private DateTime _activityTrackedTime; 
        private TimeSpan _totalTrackedTime;

        private void LoadLastSyncTime()
        {
            _lastSyncTime = _trackerRepository.GetLastLogsSyncTime();
            OnPropertyChanged(nameof(LastSyncTimeText));
        }

        private void StartLastSyncTimer()
        {
            if(_lastSyncTimer != null)
            {
                _lastSyncTimer.Stop();
                _lastSyncTimer = null;
            }

            _lastSyncTimer = new DispatcherTimer();
            _lastSyncTimer.Interval = TimeSpan.FromSeconds(1);
            _lastSyncTimer.Tick += (_, __) =>
            {
                var utc = _trackerRepository.GetLastLogsSyncTime();
                if (utc != null)
                {
                    _lastSyncTime = utc.Value.ToLocalTime();
                    OnPropertyChanged(nameof(LastSyncTimeText));
                }
            };
            _lastSyncTimer.Start();
        }
        #endregion

        internal async Task LoadProjectsFromServer()
        {
            var (serverProjects, isUnAuthorized) = await _projectService.GetProjectsFromServer(); 
            if (isUnAuthorized)
            {
                _mainWindowViewModel.Logout();
            } if (serverProjects == null) 
            { 
                _logger.Logger.Error("Server returned null"); 
                return; 
            }

            _logger.Logger.Info($"Fetched {serverProjects.Count} projects from server");

            // Clear local DB and insert fresh server data
            _projectRepository.Truncate();

            foreach (var project in serverProjects)
            {
                var projectData = new Dictionary<string, object> 
                { 
                    {"ProjectId", project.Id}, 
                    {"Name", project.Name}, 
                    {"Description", project.Description}, 
                    {"StartDate", project.StartDate?.ToString("o")}, 
                    {"EndDate", project.EndDate?.ToString("o")}, 
                    {"TotalTime", project.TotalTime}, 
                    {"Status", project.Status} 
                };

                _projectRepository.AddOrUpdateProject(projectData);
            }
            _logger.Logger.Info("Server projects saved to local DB");

            await LoadProjects();
        }

        private async void OnLatestImageChanged()
        {
            var imageBytes = Helpers.SharedTimer.LatestCapturedImageBytes;
            var sysImage = Helpers.SharedTimer.LatestCapturedImage;

            if (imageBytes == null && sysImage == null)
            {
                foreach (var shot in Screenshots) shot.Bitmap.Dispose();
                Screenshots.Clear();
                LatestScreenshot = null;
                SelectedIndex = -1;
                return;
            }

            Bitmap? bitmap = null;

            if (imageBytes != null)
            {
                using var ms = new MemoryStream(imageBytes);
                bitmap = new Bitmap(ms);
            }
            else
            {
                bitmap = await Task.Run(() =>
                {
                    using var ms = new MemoryStream();
                    sysImage.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    ms.Position = 0;
                    return new Bitmap(ms);
                });
            }

            if (bitmap == null)
                return;

            var captureTime = DateTime.Now;

            Dispatcher.UIThread.Post(() =>
            {
                Screenshots.Insert(0, (bitmap, captureTime));

                if (Screenshots.Count > 5)
                {
                    Screenshots[Screenshots.Count - 1].Bitmap.Dispose();
                    Screenshots.RemoveAt(5);
                }



                SelectedIndex = 0;
                LatestScreenshot = bitmap;    
                LatestScreenshotTime = captureTime;

            });
        }

        public void RefreshModeText()
        {
            OnPropertyChanged(nameof(CurrentModeText));
        }

        private async void OnTrackerStateChanged()
        {
            if (Helpers.SharedTimer.IsStart)
            {
                IsTracking = Helpers.SharedTimer.IsStart;
                StartTrackedTimer();
                // Check if tracker was started due to idle timeout (system unlock)
                if (Helpers.SharedTimer.isSystemLock)
                {
                     // Recover random slots that occurred during unmonitored idle time
                    await _userAttentivenessViewModel.RecoverMissedSlotsAsync();
                    Helpers.SharedTimer.isSystemLock = false;
                }
            }
            else
            {
                IsTracking = false;
                StopTrackerTimer();
            }
        }

        public void CheckAutoStart() 
        {
            if (isTrackerAutoStarted) return;

            var runOnStartup = _trackerSettings?.RunOnStartup ?? false;
            var isZeroClick = _trackerSettings?.IsZeroClick ?? false;

            if (!runOnStartup && !isZeroClick)
                return;

            var projectId = SelectedProject?.Id;
            var projects = Projects;

            if (projectId == null || projectId == 0 || projects == null || !projects.Any())
                return;
            if (!Helpers.SharedTimer.IsStart)
            {

                if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime {MainWindow: MainWindow mainWindow })
                {
                    mainWindow.StartTracker();
                }

                isTrackerAutoStarted = true;
            }
        }

        public async Task<bool> CheckZeroClick() 
        {
            // Right after sign-in the settings may still be on their way from the server.
            if (_trackerSettings == null)
                await LoadTrackerSettingsAsync();
            var isZeroClick = _trackerSettings?.IsZeroClick ?? false;
            if (isZeroClick)
            {
                Helpers.SharedTimer.isZeroClickEnable = true;

            }
            else
            {
                Helpers.SharedTimer.isZeroClickEnable = false;
            }

            return isZeroClick;
        }

        private void NewsAlertList_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) 
        { 
            OnPropertyChanged(nameof(HasNewsAlerts)); 
            OnPropertyChanged(nameof(IsNewsAlertEmpty)); 
        }
    }
}
