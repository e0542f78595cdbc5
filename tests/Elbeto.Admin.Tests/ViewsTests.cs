/*
 * The settings, profile and news-alert screens and the update check, through the view models and
 * views the screens use, against the stand-in server.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Elbeto.Admin.Desktop.Avalonia;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.UpdateService;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Tests;

/// <summary>
/// Tests view models and views on the shared app instance. It resolves them from Program.Services
/// and runs UI work through the fixture's OnUi helper. Server state is changed through the
/// fixture's Admin calls, which send a JSON body to an admin path. The settings and appcast tests
/// put the old server value back in finally blocks. The checks cover both the view model's state
/// and what the server returns afterwards.
/// </summary>
[Collection("app")]
public class ViewsTests
{
    private readonly AppFixture _app = AppFixture.Instance;

    [Fact]
    public void Settings_sync_picks_up_a_change_made_on_the_server_and_stamps_the_time()
    {
        var vm = Program.Services.GetRequiredService<SettingsViewModel>();
        var repository = Program.Services.GetRequiredService<ISettingRepository>();
        // The first sync reads the current ImageQuality. The changed value is whichever of 90 and
        // 70 differs from it, so there is always a real change: 90 becomes 70, and any other value
        // becomes 90.
        int old = _app.OnUi(async () => (int)(await vm.SyncTrackerSettings()).ImageQuality);
        int changed = old == 90 ? 70 : 90;
        // The admin path ends in the tenancy name Acme, the same one the profile test expects.
        _app.Admin("/admin/settings/Acme", $"{{\"ImageQuality\":{changed}}}");
        try
        {
            var synced = _app.OnUi(() => vm.SyncTrackerSettings());

            Assert.Equal(changed, (int)synced.ImageQuality);
            // The sync returns the same instance the view model keeps. The repository must hold
            // the new value and the same non-empty sync time.
            Assert.Same(synced, vm.TrackerSettings);
            Assert.Equal(changed, (int)repository.GetSettings()!.ImageQuality);
            Assert.False(string.IsNullOrEmpty(synced.LastSyncTime));
            Assert.Equal(synced.LastSyncTime, repository.GetLastSyncTime());
        }
        finally
        {
            _app.Admin("/admin/settings/Acme", $"{{\"ImageQuality\":{old}}}");
            // The old value is restored and synced again, so later tests see the server's original
            // setting.
            _app.OnUi(() => vm.SyncTrackerSettings());
        }
    }

    [Fact]
    public void Profile_loads_the_users_details()
    {
        var vm = Program.Services.GetRequiredService<UserProfileViewModel>();

        // GetUserProfile returns the profile together with a logout flag, which must be false for
        // the signed-in user.
        var (profile, logout) = _app.OnUi(() => vm.GetUserProfile());

        Assert.False(logout);
        Assert.Equal(AppFixture.AliceId, profile!.UserId);
        Assert.Equal("alice@acme.example", profile.EmailAddress);
        Assert.Equal("Acme", profile.TenancyName);
    }

    [Fact]
    public void Ticked_alerts_marked_as_read_leave_the_profile_and_the_server()
    {
        const int id = 9061;
        // Pushes alert 9061 to the user. The array holds the id, two text values and the list of
        // target user ids.
        _app.Admin("/admin/push/NewsAlertMessageFromWeb", $"[{id},\"Views test\",\"Mark me read\",[{AppFixture.AliceId}]]");
        var vm = Program.Services.GetRequiredService<UserProfileViewModel>();

        _app.OnUi(async () =>
        {
            var view = Program.Services.GetRequiredService<UserProfileView>();
            await view.GetNewsAlertData();
            Assert.Contains(vm.NewsAlertList, a => a.Id == id);
            // The profile's notification count equals the number of alerts listed.
            Assert.Equal(vm.NewsAlertList.Count, vm.NotificationCount);
            // The server sends its unread alerts with IsRead false; the dashboard counts them all as new.
            var dashboard = Program.Services.GetRequiredService<DashboardViewModel>();
            await Program.Services.GetRequiredService<DashboardView>().GetNewsAlertData();
            Assert.Contains(dashboard.NewsAlertList, a => a.Id == id);
            Assert.Equal(dashboard.NewsAlertList.Count, dashboard.NewNewsAlertCount);

            // The id is selected first, so the read update acts on it. After a successful update,
            // the alert leaves the list and the selection empties.
            await vm.SelectNewsAlertId(id);
            Assert.True(await view.UpdateNewsAlertsReadStatusAsync([id]));
            Assert.DoesNotContain(vm.NewsAlertList, a => a.Id == id);
            Assert.Empty(vm.SelectedNewsAlertIds);

            // Asks the server again. Its unread alerts must no longer include the id.
            var (unread, _) = await vm.GetAllNewsAlertAsync();
            Assert.DoesNotContain(unread, a => a.Id == id);
            return true;
        });
    }

    [Fact]
    public void A_newer_version_in_the_appcast_shows_the_update_banner()
    {
        // The appcast version is set one major version above the entry assembly's, with minor and
        // patch at zero, so it is newer than the running version.
        var running = Assembly.GetEntryAssembly()!.GetName().Version!;
        _app.Admin($"/admin/appcast?version={running.Major + 1}.0.0", "{}");
        try
        {
            // The updater is started and then polled every 100 ms for about ten seconds until
            // SharedTimer.IsUpdateAvailable is set.
            Program.Services.GetRequiredService<AutoUpdaterService>().Start();
            for (int i = 0; i < 100 && !SharedTimer.IsUpdateAvailable; i++)
                Thread.Sleep(100);

            Assert.True(SharedTimer.IsUpdateAvailable);
            // The settings view must report the same flag on the UI thread.
            _app.OnUi(() => Assert.True(Program.Services.GetRequiredService<SettingsView>().IsUpdateAvailable));
        }
        finally
        {
            // The appcast version is set back to 1.0.0.
            _app.Admin("/admin/appcast?version=1.0.0", "{}");
        }
    }
}
