/*
 * Hosts the main shell. Once the window opens, it validates the signed-in user and then either
 * fills the header, navigation bar and dashboard, or shows the login window and closes itself.
 * Navigation methods swap views into MainContent through the navigation service, which the
 * constructor binds to that control. The dashboard view model is shared state: its tracked time
 * feeds the header, its projects, settings and news alerts reload on each return to the dashboard,
 * and its timer starts with tracking. The shouldCloseWindow flag decides whether a close request
 * really closes the window or only minimizes it.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Navigation;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Desktop.Avalonia;

public partial class MainWindow : Window
{
    private readonly IServiceProvider _serviceProvider;
    private readonly MainWindowViewModel _mainWindowViewModel;
    private readonly INavigationService _navigator;
    private readonly ILoggerService _logger;
    public UserProfileViewModel _userProfileViewModel { get; set; }
    private readonly DashboardViewModel _dashboardViewModel;
    private readonly UserAttentivenessViewModel _userAttentivenessViewModel;
    
    /// <summary>
    /// Read by OnClosing: true lets the next close go through, false turns it into a minimize. It
    /// is set before logout or the redirect to login, and cleared on each dashboard navigation.
    /// </summary>
    private bool shouldCloseWindow;

    // XAML ONLY
    public MainWindow()
    {
        InitializeComponent();
    }

    // MASTER CONSTRUCTOR
    public MainWindow(IServiceProvider serviceProvider, MainWindowViewModel mainWindowViewModel, INavigationService navigator, UserProfileViewModel userProfileViewModel, DashboardViewModel dashboardViewModel, UserAttentivenessViewModel userAttentivenessViewModel)
        : this()
    {
        _serviceProvider = serviceProvider;
        _mainWindowViewModel = mainWindowViewModel; 
        _userAttentivenessViewModel = userAttentivenessViewModel;
        _navigator = navigator;

        _logger = _serviceProvider.GetRequiredService<ILoggerService>();
        _logger.Logger.Info("MainWindow initialized");


        // _userProfileViewModel from DI service
        _userProfileViewModel = userProfileViewModel;

        // Set the main content area for navigation
        _navigator.Initialize(MainContent);
        
        // InitializeAsync runs on every Opened event, after the constructor has bound the
        // navigator to MainContent.
        Opened += async (_, __) =>
        {
            await InitializeAsync();
        };
         _dashboardViewModel = dashboardViewModel;
         
         Closing += OnClosing;
    }
    
    private void OnClosing(object? sender, WindowClosingEventArgs e)
    {
        // Cancel only if NOT logging out
        if (!shouldCloseWindow)
        {
            // Cancelling the close keeps this window and its view models alive, and the window is
            // minimized instead.
            e.Cancel = true;
            WindowState = WindowState.Minimized;
        }
    }

    public async Task InitializeAsync()
    {
        _logger.Logger.Info("MainWindow InitializeAsync started");

        RegisterSignalRService();
        if (await _mainWindowViewModel.ValidateUserAsync())
        {
            _logger.Logger.Info("User authenticated — navigating to Dashboard");

            // show Header
            Header.FullName = _mainWindowViewModel.UserFullName;
            // Seeds the header with the view model's current text; the value computed just below
            // then overwrites it.
            Header.TotalTrackedTimeText = _dashboardViewModel.TotalTrackedTimeText;

            // subscribe once; no need to store the handler
            _dashboardViewModel.TotalTrackedTimeUpdated += (_, __) =>
            {
                // Post queues the header update onto the UI thread, so the handler works whichever
                // thread raises the event.
                Dispatcher.UIThread.Post(() => Header.TotalTrackedTimeText = _dashboardViewModel.TotalTrackedTimeText);
            };

            // compute initial value
            // The hh\:mm\:ss format shows only the hours part of the span, so 1 h 5 min 9 s
            // becomes 01:05:09 and 26 h 5 min 9 s becomes 02:05:09.
            Header.TotalTrackedTimeText = _dashboardViewModel.LoadTrackedTime().ToString(@"hh\:mm\:ss");

            Header.SetViewModel(_userProfileViewModel);
            NavigationBar.DataContext = _userProfileViewModel;
            await NavigateToDashboard();
        }
        else
        {
            _logger.Logger.Warn("User not authenticated — redirecting to LoginView");

            var loginView = _serviceProvider.GetRequiredService<LoginView>();
            // Must be set before Close(), or OnClosing would cancel the close and only minimize
            // this window behind the login view.
            shouldCloseWindow = true;
            loginView.Show();
            Close();
        }
    }

    
    public void NavigateToSettings()
    {
        _navigator.Navigate<SettingsView>();
    }

    
    public async Task NavigateToDashboard()
    {
        // Re-arms minimize-on-close, since a logout or the login redirect may have set the flag.
        shouldCloseWindow = false;
        _dashboardViewModel.LoadProjects();
        _dashboardViewModel.LoadTrackerSettingsAsync();

        CheckLatestNewsAlerts();
        
        // Zero-click mode starts tracking automatically, but never calls StartTracker while the
        // shared timer is already running.
        if (await _dashboardViewModel.CheckZeroClick() && !SharedTimer.IsStart)
        {
            await StartTracker();
        }

        // Apply zero-click UI
        Dispatcher.UIThread.Post(() =>
        {
            // The posted action runs after this method's synchronous steps, including the Navigate
            // call below, so MainContent is checked only once navigation has been requested.
            if (MainContent.Content is DashboardView dv)
            {
                dv.ApplyZeroClickUI();
            }
        });
        Footer?.ApplyZeroClickUI();
        NavigationBar.ApplyZeroClickUI();

        _navigator.Navigate<DashboardView>();
    }

    private async Task<bool> CheckLatestNewsAlerts()
    {
        var latestNewsAlert = await _userProfileViewModel.GetAllNewsAlertAsync();
        // When the second tuple item is true, the current list is left as is and false is
        // returned; otherwise its contents are replaced with the fetched alerts.
        if (latestNewsAlert.Item2)
            return false;
        _dashboardViewModel.NewsAlertList.Clear();
        foreach (var newsAlert in latestNewsAlert.Item1)
        {
            _dashboardViewModel.NewsAlertList.Add(newsAlert);
        }
        return true;
    }
    
    public async void NavigateToUserProfile()
    {
        _navigator.Navigate<UserProfileView>();
        await CheckLatestNewsAlerts();
    }

    public void NavigateToSupport()
    {
        _navigator.Navigate<SupportView>();
    }

    public void NavigateToSystemConfiguration()
    {
        _navigator.Navigate<SystemConfigurationView>();
    }
    
    public async Task StartTracker()
    {
        _logger.Logger.Info("Starting tracker");
        // Each step is awaited before the next, so the dashboard timer starts only after missed
        // slots are recovered, and unsubmitted logs are retried last.
        _mainWindowViewModel.StartTracker();

        // Recover any missed slots
        await _userAttentivenessViewModel.RecoverMissedSlotsAsync();

        _dashboardViewModel.StartTrackedTimer(false);
        await _userAttentivenessViewModel.RetryUnsubmittedLogsAsync();
    }

    public async void RegisterSignalRService()
    {
        _logger.Logger.Info("RegisterSignalRService invoked");
        try
        {
            await _serviceProvider.GetRequiredService<ISignalRClient>().Start();
        }
        catch (Exception ex)
        {
            _logger.Logger.Error(ex, "SignalR connection failed");
        }
    }

    public async Task StopTracker()
    {
        _logger.Logger.Info("Stopping tracker");
        // The stop reason comes from SharedTimer and is passed through to the view model.
        await _mainWindowViewModel.StopTracker(SharedTimer.GetLogforEnumForStopTimer());
    }

    public async Task Logout()
    {
        // Set first so that any close request after logout goes through instead of minimizing.
        shouldCloseWindow = true;
        // DateTime.Today resets the activity time to midnight of the current day before the
        // tracker stops.
        _dashboardViewModel.ActivityTrackedTime = DateTime.Today;
        await StopTracker();
        await _mainWindowViewModel.Logout();
    }
}
