/*
 * The main window's session logic. ValidateUserAsync restores the signed-in user from the local
 * profile, or from the session the startup token login applied, and hands the user id and token to
 * the tracker and the request helper. StartTracker and StopTracker drive the shared tracker, the
 * two popups ask about the activity and tell about idle time, and Logout ends the session, empties
 * the local stores and goes back to the login window.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Elbeto.Admin.Base;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Enums;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Navigation;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.UserProfile;

namespace Elbeto.Admin.Desktop.Avalonia.ViewModels;

public class MainWindowViewModel
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IUserProfileRepository _userProfileRepository;
    private readonly IUserProfileService _userProfileService;
    private readonly INavigationService _navigationService;
    private readonly ILoggerService _logger;

    public string UserFullName { get; private set; } = "";

    public MainWindowViewModel(IServiceProvider serviceProvider, IUserProfileRepository userProfileRepository, IUserProfileService userProfileService,
        INavigationService navigationService, ILoggerService logger, TrackerlogDataOperation trackerlogDataOperation)
    {
        _serviceProvider = serviceProvider;
        _userProfileRepository = userProfileRepository;
        _userProfileService = userProfileService;
        _navigationService = navigationService;
        _logger = logger;
        SharedTimer.TrackerLogWriter = trackerlogDataOperation;
    }

    /// <summary>
    /// True when a user id and token are stored locally or were applied by the startup token login;
    /// a profile without a name is completed from the server.
    /// </summary>
    public async Task<bool> ValidateUserAsync()
    {
        var profile = _userProfileRepository.GetUserProfile();
        long userId = Convert.ToInt64(profile.GetValueOrDefault("UserId"));
        string? token = profile.GetValueOrDefault("DesktopAuthToken")?.ToString();

        if (userId <= 0 || string.IsNullOrWhiteSpace(token))
        {
            if (CommonConsts.UserId <= 0 || string.IsNullOrWhiteSpace(CommonConsts.DesktopAuthToken))
                return false;
            userId = CommonConsts.UserId;
            token = CommonConsts.DesktopAuthToken;
            _userProfileRepository.SaveUserProfile(new UserProfileDetailsDto { UserId = userId, DesktopAuthToken = token });
        }

        SharedTimer.userId = userId;
        // A session the start already applied with this token keeps its version tag.
        if (CommonConsts.UserId != userId || CommonConsts.DesktopAuthToken.Split("#VF-TRK#")[0] != token.Split("#VF-TRK#")[0])
        {
            CommonConsts.UserId = userId;
            CommonConsts.DesktopAuthToken = token;
            APIRequestHelper.DesktopAuthToken = token;
        }

        string? name = profile.GetValueOrDefault("Name")?.ToString();
        string? surname = profile.GetValueOrDefault("Surname")?.ToString();
        if (string.IsNullOrWhiteSpace(name))
        {
            var (serverProfile, _) = await _userProfileService.GetUserProfileAsync();
            if (serverProfile != null)
            {
                serverProfile.UserId = userId;
                serverProfile.DesktopAuthToken = token;
                _userProfileRepository.SaveUserProfile(serverProfile);
                (name, surname) = (serverProfile.Name, serverProfile.Surname);
            }
        }
        UserFullName = $"{name} {surname}".Trim();
        _logger.Logger.Info($"User {userId} validated");
        return true;
    }

    public Task StartTracker() => SharedTimer.Start(SharedTimer.CurrentAppMode);

    public Task StopTracker(LogForEnum stopKind) => SharedTimer.Stop(stopKind);

    /// <summary>Asks whether the user still works on the activity; No stops tracking, except on a zero-click tenant.</summary>
    public async Task ShowActivityPopUp()
    {
        var answer = await Dispatcher.UIThread.InvokeAsync(() => MessageBoxManager.GetMessageBoxStandard(
            "Activity", $"Are you still working on \"{SharedTimer.Activity}\"?", ButtonEnum.YesNo, Icon.Question).ShowAsync());
        SharedTimer.LastActivityPopupShown = DateTime.UtcNow;
        SharedTimer.IsActivityPopupOpen = false;
        if (answer == ButtonResult.No && SharedTimer.IsStart && !SharedTimer.isZeroClickEnable)
            await StopTracker(SharedTimer.GetLogforEnumForStopTimer());
    }

    /// <summary>Shows the idle notice without waiting for it, so idle tracking starts at once.</summary>
    public Task ShowIdlePopUp()
    {
        Dispatcher.UIThread.Post(() => _ = MessageBoxManager.GetMessageBoxStandard(
            "Idle", "You have been idle. Tracking continues as idle time until you are back.", ButtonEnum.Ok, Icon.Info).ShowAsync());
        return Task.CompletedTask;
    }

    public async Task Logout()
    {
        _logger.Logger.Info("Logging out");
        if (SharedTimer.IsStart)
            await StopTracker(SharedTimer.GetLogforEnumForStopTimer());

        _userProfileRepository.LogoutAndClearData();
        var appData = await AppDataHelper.LoadAsync();
        appData.UserInfo = null;
        await AppDataHelper.SaveAsync(appData, immediate: true);
        CommonConsts.UserId = 0;
        CommonConsts.DesktopAuthToken = "";
        APIRequestHelper.DesktopAuthToken = "";

        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop) return;
            var mainWindows = desktop.Windows.OfType<MainWindow>().ToList();
            _navigationService.ClearCache();
            var loginView = _serviceProvider.GetRequiredService<LoginView>();
            desktop.MainWindow = loginView;
            loginView.Show();
            foreach (var window in mainWindows) window.Close();
        });
    }
}
