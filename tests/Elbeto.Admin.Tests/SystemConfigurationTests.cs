/*
 * System configuration and the installed-apps sync: this machine's details reach the stand-in
 * through the view model the view's Sync calls, and the installed-apps service sends the diff
 * against its cache file, rewriting the cache only after the server took it.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Elbeto.Admin.Base;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Desktop.Avalonia;
using Elbeto.Admin.Desktop.Avalonia.BackgroundServices;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.InstalledApps;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Tests;

/// <summary>
/// Drives the machine-details sender and the installed-apps sender on the shared app instance. It
/// then checks the JSON files the server wrote under the fixture's server data folder, one file per
/// user id. Each test runs ValidateUserAsync on the main window view model before sending. The
/// installed-apps test wraps the registered IInstalledAppsService in GivenApps, so the test sets
/// the local app list and decides whether posts fail, while successful posts still reach the real
/// service. It then runs three TrySendAsync rounds and reads the cache file between them.
/// </summary>
[Collection("app")]
public class SystemConfigurationTests
{
    private readonly AppFixture _app = AppFixture.Instance;

    [Fact]
    public async Task Sync_collects_this_machines_details_and_posts_them()
    {
        await Program.Services.GetRequiredService<MainWindowViewModel>().ValidateUserAsync();
        var viewModel = Program.Services.GetRequiredService<SystemConfigurationViewModel>();

        // The returned sync time must be non-empty. The server stores the posted details as the
        // user's id plus .json under systeminfo.
        var syncTime = await viewModel.SendUserSystemConfigurationToServer();

        Assert.NotEmpty(syncTime);
        var stored = JsonNode.Parse(File.ReadAllText(Path.Combine(_app.ServerDataDir, "systeminfo", $"{AppFixture.AliceId}.json")))!;
        // The stored JSON uses camelCase names. Its machine name must match this process's, and at
        // least one network interface must be listed.
        Assert.Equal(Environment.MachineName, (string)stored["machineName"]);
        Assert.NotEmpty(stored["networkInterfaces"]!.AsArray());
    }

    [Fact]
    public async Task Installed_apps_diff_sends_new_and_removed_apps_and_keeps_the_cache_on_a_failed_post()
    {
        await Program.Services.GetRequiredService<MainWindowViewModel>().ValidateUserAsync();
        // Deleting the cache makes the first round diff against nothing, so every listed app
        // counts as new.
        File.Delete(CommonConsts.InstalledAppsCacheFile);
        var apps = new GivenApps(Program.Services.GetRequiredService<IInstalledAppsService>());
        // The service is built by hand around the wrapper rather than taken from the provider, so
        // the wrapper's list and failure switch are the ones it uses.
        var service = new SendInstalledAppsBGService(apps, Program.Services.GetRequiredService<IUserProfileRepository>(),
            Program.Services.GetRequiredService<MainWindowViewModel>());

        // Round one: both apps are new and the post succeeds, so the server's file then holds
        // exactly Alpha Editor and Beta Player.
        apps.List = [new() { Name = "Alpha Editor", Version = "1.0" }, new() { Name = "Beta Player" }];
        await service.TrySendAsync();
        Assert.Equal(["Alpha Editor", "Beta Player"], ServerApps());

        // Round two: Alpha Editor is gone and Gamma Tool is new, but the post fails. The cache
        // must still hold round one's list, with Alpha present and Gamma absent.
        apps.List = [new() { Name = "Beta Player" }, new() { Name = "Gamma Tool" }];
        apps.FailPost = true;
        await service.TrySendAsync();
        Assert.Contains("Alpha Editor", File.ReadAllText(CommonConsts.InstalledAppsCacheFile));
        Assert.DoesNotContain("Gamma Tool", File.ReadAllText(CommonConsts.InstalledAppsCacheFile));

        // Round three diffs against the same unchanged cache and the post succeeds. The cache is
        // rewritten only then.
        apps.FailPost = false;
        await service.TrySendAsync();
        Assert.Equal(["Beta Player", "Gamma Tool"], ServerApps());
        // Only Gamma Tool, as new, and Alpha Editor, flagged uninstalled, are in the third post.
        // Beta Player appears in both lists, so it is not sent. New apps come before removed ones.
        Assert.Equal(["Gamma Tool:False", "Alpha Editor:True"], apps.Sent.Last().Select(a => $"{a.Name}:{a.IsUninstalled}"));
        Assert.DoesNotContain("Alpha Editor", File.ReadAllText(CommonConsts.InstalledAppsCacheFile));
    }

    /// <summary>
    /// Parses the server's installed-apps file for the user as an object keyed by app name. It
    /// returns the keys sorted, so the asserts do not depend on the order the server wrote.
    /// </summary>
    private string[] ServerApps() =>
        JsonNode.Parse(File.ReadAllText(Path.Combine(_app.ServerDataDir, "installedapps", $"{AppFixture.AliceId}.json")))!
            .AsObject().Select(p => p.Key).Order().ToArray();

    /// <summary>The machine's app list as the test gives it (the Windows registry reader has nothing on Linux); posts go to the real service.</summary>
    private sealed class GivenApps(IInstalledAppsService real) : IInstalledAppsService
    {
        /// <summary>
        /// GetLocalInstalledApps returns this list as it stands. The test swaps it between rounds.
        /// </summary>
        public List<InstalledAppDto> List = [];
        public bool FailPost;
        public List<List<InstalledAppDto>> Sent = [];

        public List<InstalledAppDto> GetLocalInstalledApps() => List;

        /// <summary>
        /// Every call is recorded in Sent, failed ones included. When FailPost is set, the call
        /// returns (false, false), a failure that is not an unauthorized reply, without contacting
        /// the server.
        /// </summary>
        public Task<(bool success, bool unauthorized)> SendInstalledAppsToServerAsync(long userId, List<InstalledAppDto> apps)
        {
            Sent.Add(apps);
            return FailPost ? Task.FromResult((false, false)) : real.SendInstalledAppsToServerAsync(userId, apps);
        }
    }
}
