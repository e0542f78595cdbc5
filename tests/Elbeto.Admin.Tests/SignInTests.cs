/*
 * Sign in and out through the login window and its view model and the main window and its view
 * model, against the stand-in server. Each test leaves alice signed in with the session the start
 * gave her.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using Elbeto.Admin.Base;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Desktop.Avalonia;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using Elbeto.Admin.Desktop.Avalonia.Models.Authentication;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Tests;

/// <summary>
/// This class runs in the shared collection; Dispose below runs after each test.
/// </summary>
[Collection("app")]
public class SignInTests : IDisposable
{
    private readonly AppFixture _app = AppFixture.Instance;
    /// <summary>
    /// xUnit creates a new instance for each test, so this field holds the token as it was just
    /// before that test.
    /// </summary>
    private readonly string _startToken = CommonConsts.DesktopAuthToken;

    private static T Get<T>() => Program.Services.GetRequiredService<T>();

    /// <summary>
    /// Any other password gives a sign-in that must fail.
    /// </summary>
    private static LoginModel Alice(string password = "alice-pass") => new() { UserName = "alice", Password = password };

    [Fact]
    public async Task Password_sign_in_opens_the_session_with_the_users_name()
    {
        var result = await Get<LoginViewModel>().LoginAsync(Alice());
        var main = Get<MainWindowViewModel>();

        Assert.True(result!.Success);
        Assert.True(await main.ValidateUserAsync());
        Assert.Equal("Alice Archer", main.UserFullName);
        // Validation also stores the user's id in SharedTimer, and the request helper takes the
        // token from the sign-in result.
        Assert.Equal(AppFixture.AliceId, SharedTimer.userId);
        Assert.Equal(result.Result.DesktopAuthToken, APIRequestHelper.DesktopAuthToken);
    }

    [Fact]
    public async Task Empty_fields_are_marked_a_wrong_password_fails_and_a_second_tenancy_is_asked_for_without_touching_the_session()
    {
        // The window is shown and clicked on the headless UI thread, inside one dispatched call.
        _app.OnUi(() =>
        {
            var login = Get<LoginView>();
            login.Show();
            // Clicking Login while both fields are empty is what should mark them.
            login.GetLogicalDescendants().OfType<Button>().Single(b => b.Content as string == DesktopTrackerMessage.Login)
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // The template border named PART_BorderElement exists only once the shown window has
            // applied the TextBox template, and the test expects the colour #D13438 on it.
            var border = login.FindControl<TextBox>("txtUsername")!.GetVisualDescendants().OfType<Border>().Single(b => b.Name == "PART_BorderElement");
            Assert.Equal(Color.Parse("#D13438"), ((ISolidColorBrush)border.BorderBrush).Color);
            login.Close();
        });
        var wrong = await Get<LoginViewModel>().LoginAsync(Alice("wrong"));
        var sam = await Get<LoginViewModel>().LoginAsync(new LoginModel { UserName = "sam", Password = "sam-acme-pass" });

        Assert.False(wrong!.Success);
        Assert.True(sam!.Result.RequiresTenancySelection);
        // Neither the failed sign-in nor sam's half-finished one replaced the stored user id.
        Assert.Equal(AppFixture.AliceId, Get<IUserProfileRepository>().GetUserId());
    }

    [Fact]
    public async Task Desktop_token_sign_in_opens_the_session_with_the_users_name()
    {
        var result = await Get<LoginViewModel>().LoginWithDesktopAuthTokenAsync(new DesktopAuthTokenRequestModel { Token = AppFixture.AliceToken });
        var main = Get<MainWindowViewModel>();

        Assert.True(result!.Success);
        Assert.True(await main.ValidateUserAsync());
        Assert.Equal("Alice Archer", main.UserFullName);
    }

    [Fact]
    public async Task Logout_empties_the_local_stores_and_the_saved_session()
    {
        // Logout clears the saved UserInfo, so it is kept here and written back after alice signs
        // in again.
        var userInfo = (await AppDataHelper.LoadAsync()).UserInfo;
        try
        {
            // The async overload of OnUi needs a result, so the lambda returns true.
            _app.OnUi(async () =>
            {
                await Get<MainWindowViewModel>().Logout();
                return true;
            });

            Assert.Empty(Get<IUserProfileRepository>().GetUserProfile());
            Assert.Null(Get<ISettingRepository>().GetSettings());
            Assert.Empty(Get<IProjectRepository>().GetAllProjects());
            Assert.Null((await AppDataHelper.LoadAsync()).UserInfo);
            // With the stores emptied, validation must fail.
            Assert.False(await Get<MainWindowViewModel>().ValidateUserAsync());
        }
        finally
        {
            await SignAliceInAgainAsync(userInfo);
        }
    }

    [Fact]
    public async Task After_logout_another_users_sign_in_reaches_the_server_with_the_new_token_and_a_fresh_dashboard()
    {
        var userInfo = (await AppDataHelper.LoadAsync()).UserInfo;
        var dashboard = Get<DashboardViewModel>();
        try
        {
            _app.OnUi(async () =>
            {
                // The dashboard is opened while alice is signed in, so it holds her state before
                // the logout, and bob's dashboard must not show it.
                await Get<MainWindow>().NavigateToDashboard();
                await Get<MainWindowViewModel>().Logout();
                return true;
            });
            // Bob signs in with his own desktop token, which later requests must carry.
            await Get<LoginViewModel>().LoginWithDesktopAuthTokenAsync(new DesktopAuthTokenRequestModel { Token = "BOB-DESKTOP-TOKEN" });
            var main = Get<MainWindowViewModel>();

            Assert.True(await main.ValidateUserAsync());
            Assert.StartsWith("Bob", main.UserFullName);

            // His dashboard starts as on a fresh start: his own default activity, and his zero-click tenant tracks by itself.
            _app.OnUi(async () =>
            {
                await Get<MainWindow>().NavigateToDashboard();
                // Waits up to 100 × 100 ms, about 10 seconds, for the dashboard to set its
                // activity; the wait runs inside the dispatched call so queued UI work can run.
                for (int i = 0; i < 100 && dashboard.Activity == null; i++) await Task.Delay(100);
                return true;
            });
            Assert.Equal("Working on Support desk", dashboard.Activity);
            Assert.True(SharedTimer.isZeroClickEnable);
            Assert.True(SharedTimer.IsStart);
        }
        finally
        {
            // Bob is signed out before alice signs in again, so his session does not stay behind
            // in the local stores.
            _app.OnUi(async () =>
            {
                await Get<MainWindowViewModel>().Logout();
                return true;
            });
            await SignAliceInAgainAsync(userInfo);
        }
    }

    /// <summary>Signs alice in as the login window does, then reloads what the dashboard loads after it.</summary>
    private async Task SignAliceInAgainAsync(UserInfo userInfo)
    {
        await Get<LoginViewModel>().LoginAsync(Alice());
        await Get<MainWindowViewModel>().ValidateUserAsync();
        // The projects and tracker settings are loaded on the UI thread, as the dashboard does
        // after signing in.
        _app.OnUi(async () =>
        {
            var dashboard = Get<DashboardViewModel>();
            await dashboard.LoadProjects();
            await dashboard.LoadTrackerSettingsAsync();
            return true;
        });
        var appData = await AppDataHelper.LoadAsync();
        appData.UserInfo = userInfo;
        // immediate: true writes the data at once, before the next test reads it.
        await AppDataHelper.SaveAsync(appData, immediate: true);
    }

    /// <summary>
    /// Puts back the session as the start left it (the token file's tagged token), which the start's
    /// checks read: with no stored profile, the main window takes the session from CommonConsts.
    /// </summary>
    public void Dispose()
    {
        // The order matters: the token is put back before the profile is cleared and the session
        // is validated again.
        CommonConsts.DesktopAuthToken = _startToken;
        Get<IUserProfileRepository>().ClearUserProfile();
        // Dispose is synchronous, so the validation is waited on here.
        Get<MainWindowViewModel>().ValidateUserAsync().GetAwaiter().GetResult();
    }
}
