/*
 * The start: the program's own service provider holds every view and service, the token file signs
 * the user in and the session is kept in the encrypted app data, a second instance stops, and a
 * termination signal ends the whole app.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Elbeto.Admin.Base;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Desktop.Avalonia;

namespace Elbeto.Admin.Tests;

/// <summary>
/// Runs against the single app instance that AppFixture.Instance shares, so each test reads the
/// live Program.Services and CommonConsts state that the fixture's start-up left behind. The "app"
/// collection makes xUnit run these tests one after another rather than in parallel. The resolution
/// test rebuilds the list of registrations by calling Program's non-public ConfigureServices, then
/// resolves each type from the running provider. The second-instance test calls Program.Main while
/// the fixture's instance is running. The signal test starts a separate child process with its own
/// folders.
/// </summary>
[Collection("app")]
public class StartupTests
{
    private readonly AppFixture _app = AppFixture.Instance;

    [Fact]
    public void Every_registered_view_and_service_resolves()
    {
        var services = new ServiceCollection();
        // ConfigureServices is non-public, so it is reached by reflection on a fresh Program. The
        // collection it fills serves only as the list of service types to look up; it is never
        // built into a provider.
        typeof(Program).GetMethod("ConfigureServices", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .Invoke(new Program(), [services]);

        // Windows and views are among the types resolved, so the lookups run through the fixture's
        // UI-thread helper.
        _app.OnUi(() =>
        {
            // Open generic registrations are skipped because GetService cannot resolve a generic
            // type definition.
            foreach (var descriptor in services.Where(d => !d.ServiceType.IsGenericTypeDefinition))
                Assert.NotNull(Program.Services.GetService(descriptor.ServiceType));
            Assert.NotNull(Program.Services.GetRequiredService<MainWindow>());
            Assert.NotNull(Program.Services.GetRequiredService<LoginView>());
            // Only hosted services whose namespace ends in BackgroundServices are counted, and
            // there must be exactly six of them.
            Assert.Equal(6, Program.Services.GetServices<IHostedService>().Count(s => s.GetType().Namespace!.EndsWith("BackgroundServices")));
        });
    }

    [Fact]
    public async Task Token_file_signs_in_at_start_and_the_session_is_saved()
    {
        // The fixture's start-up filled these values from the token file. The token must hold the
        // machine name between two copies of the marker.
        Assert.Equal(AppFixture.AliceId, CommonConsts.UserId);
        Assert.Contains("#VF-TRK#" + CommonConsts.MachineName + "#VF-TRK#", CommonConsts.DesktopAuthToken);

        // The helper decrypts the saved data. The raw file text must not contain the user's name
        // in any letter case.
        var saved = await AppDataHelper.LoadAsync();
        Assert.Equal(AppFixture.AliceId, saved.UserInfo!.UserId);
        Assert.Equal(_app.BaseUrl, saved.CompanyApiUrl);
        Assert.DoesNotContain("alice", File.ReadAllText(CommonConsts.AppDataFile), StringComparison.OrdinalIgnoreCase);
    }

    [Fact]
    public async Task Second_instance_stops_before_anything_starts()
    {
        // Console output is captured so the message Main prints can be checked. The original
        // writer is restored even if Main throws.
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            // Main runs on a pool thread. Because the fixture's instance already runs, Main is
            // expected to return instead of starting a second app.
            await Task.Run(() => Program.Main([]));
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("Application already running.", output.ToString());
    }

    [Fact]
    public void A_termination_signal_ends_the_window_and_the_process()
    {
        // A fresh temporary home and its XDG data and config folders give the child process its
        // own app data, separate from the test run's.
        var home = Directory.CreateTempSubdirectory("elbeto-signal-").FullName;
        // Runs the built program assembly through dotnet and overrides the base URL with a
        // command-line configuration key.
        var start = new ProcessStartInfo("dotnet")
        {
            ArgumentList = { typeof(Program).Assembly.Location, $"--AppSettings:BaseUrl={_app.BaseUrl}" },
            RedirectStandardOutput = true,
            UseShellExecute = false
        };
        start.Environment["HOME"] = home;
        start.Environment["XDG_DATA_HOME"] = Path.Combine(home, ".local", "share");
        start.Environment["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
        using var app = Process.Start(start)!;
        // Completes when the child's standard output shows the hub connection line.
        var windowOpened = new TaskCompletionSource();
        app.OutputDataReceived += (_, e) =>
        {
            // The main window connects to the hub once it has opened.
            if (e.Data?.Contains("Connected to SignalR Hub") == true) windowOpened.TrySetResult();
        };
        app.BeginOutputReadLine();
        try
        {
            // Waits up to 60 seconds for the window, then sends SIGTERM through kill. The process
            // must then exit within 20 seconds.
            Assert.True(windowOpened.Task.Wait(TimeSpan.FromSeconds(60)));
            Process.Start("kill", ["-TERM", app.Id.ToString()])!.WaitForExit();
            Assert.True(app.WaitForExit(20000));
        }
        finally
        {
            // Kill(true) takes down the whole process tree if the signal did not end it, so no
            // child outlives a failed test.
            if (!app.HasExited) app.Kill(true);
        }
    }
}
