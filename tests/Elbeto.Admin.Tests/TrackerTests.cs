/*
 * Tracking: start and stop write encrypted tracker logs that the sync uploads and deletes, a log
 * the server rejects stays on disk while the logs after its batch still go, No on the activity popup stops tracking unless the tenant is
 * zero-click, idle time switches the dashboard's tracking to idle and back, and stopping logs the
 * stop kind of the current mode.
 */
using System.Reflection;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Elbeto.Admin.Base;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Enums;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Desktop.Avalonia;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.TrackerLog;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;
using Elbeto.Admin.DesktopLite.CrossPlatform.Helper;

namespace Elbeto.Admin.Tests;

/// <summary>
/// Checks the tracker on the shared app instance by reading back the .trkd files it writes under
/// the local application data folder. Each file is decrypted and deserialized into a TrackerLogDTO.
/// Tests first record the files already on disk with LogsNow and then look only at files added
/// since, so logs left by earlier tests do not count. SharedTimer's static state and the swappable
/// IdleTimeDetectionHelper.ReadIdleTime delegate are changed in place and put back in finally
/// blocks, because every test in the collection shares them. Upload checks read the files the
/// server wrote under its data folder.
/// </summary>
[Collection("app")]
public class TrackerTests
{
    private readonly AppFixture _app = AppFixture.Instance;

    /// <summary>
    /// Built from the tracker's own folder constants. NewLogs searches it recursively, because logs
    /// sit in dated subfolders such as the yyyy-MM-dd one the rejection test writes into.
    /// </summary>
    private static readonly string LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        DesktopTrackerVariable.ElbetoDesktopTrackerFolderParent, DesktopTrackerVariable.ScreenShotFolderName);

    /// <summary>The tracker logs on disk that are not in <paramref name="before"/>, oldest first.</summary>
    private static List<(string Path, TrackerLogDTO Log)> NewLogs(ISet<string> before) =>
        (Directory.Exists(LogFolder) ? Directory.GetFiles(LogFolder, "*.trkd", SearchOption.AllDirectories) : [])
        .Where(f => !before.Contains(f))
        .Select(f => (f, JsonSerializer.Deserialize<TrackerLogDTO>(EncryptionDecryptionHelper.Decrypt(File.ReadAllText(f)))!))
        .OrderBy(l => l.Item2.Timestamp).ToList();

    /// <summary>
    /// Every log path currently on disk. An empty exclusion set makes NewLogs decrypt and list them
    /// all.
    /// </summary>
    private static HashSet<string> LogsNow() => NewLogs(new HashSet<string>()).Select(l => l.Path).ToHashSet();

    /// <summary>The main window's view model, with the signed-in user handed to the tracker as its sign-in check does.</summary>
    private static MainWindowViewModel MainViewModel()
    {
        SharedTimer.userId = CommonConsts.UserId;
        return Program.Services.GetRequiredService<MainWindowViewModel>();
    }

    private static async Task WaitFor(Func<bool> condition)
    {
        // Polls every 100 ms for at most 100 tries, about ten seconds. It returns without failing
        // on timeout and leaves the verdict to the assertion that follows.
        for (int i = 0; i < 100 && !condition(); i++) await Task.Delay(100);
    }

    [Fact]
    public async Task Start_and_stop_write_logs_that_the_sync_uploads_and_deletes()
    {
        var main = MainViewModel();
        var dashboard = Program.Services.GetRequiredService<DashboardViewModel>();
        var before = LogsNow();
        // The chosen project stays while tracking when Home reloads the projects.
        var written = _app.OnUi(async () =>
        {
            var window = Program.Services.GetRequiredService<MainWindow>();
            await window.NavigateToDashboard();
            Dispatcher.UIThread.RunJobs(); // lets the new dashboard view take the activity box's text first
            // Single throws unless the loaded project list holds exactly one project with id 2.
            dashboard.SelectedProject = dashboard.Projects.Single(p => p.Id == 2);
            dashboard.Activity = "Writing tests";
            await main.StartTracker();
            window.NavigateToSettings();
            await window.NavigateToDashboard();
            // In working mode, the current mode's stop kind is Stop, which the assert below
            // expects second.
            await main.StopTracker(SharedTimer.GetLogforEnumForStopTimer());
            return NewLogs(before);
        });

        // Exactly two new logs, ordered by timestamp: the start, then the stop.
        Assert.Equal([LogForEnum.Start, LogForEnum.Stop], written.Select(l => l.Log.LogFor));
        Assert.All(written, l => Assert.Equal(("Writing tests", AppFixture.AliceId, 2), (l.Log.Activity, l.Log.UserId, l.Log.ProjectId)));
        Assert.All(written, l => Assert.Contains(l.Log.PublicIP, new[] { "127.0.0.1", "::1" })); // as the stand-in saw it

        await Task.Delay(3500); // files younger than three seconds may still be being written
        // One sync sends the user's logs. Each uploaded file must then be gone from disk and
        // appear on the server under trackerlogs/101, named after the log's FileName.
        await Program.Services.GetRequiredService<ITrackerLogService>().SendTrackerLogDataToServerAsync(AppFixture.AliceId);

        Assert.All(written, l => Assert.False(File.Exists(l.Path)));
        Assert.All(written, l => Assert.True(File.Exists(Path.Combine(_app.ServerDataDir, "trackerlogs", "101", l.Log.FileName + ".json"))));
    }

    [Fact]
    public async Task A_log_the_server_rejects_stays_on_disk_while_the_accepted_ones_go_also_past_its_batch()
    {
        // Written into today's dated folder, so the sync finds these files the same way it finds
        // files the tracker wrote.
        var folder = Path.Combine(LogFolder, DateTime.Now.ToString("yyyy-MM-dd"));
        Directory.CreateDirectory(folder);
        string Write(string fileName)
        {
            var path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".trkd");
            // Only the fields the sync needs are set. The file is encrypted with the same helper
            // NewLogs uses to decrypt.
            var log = new TrackerLogDTO { FileName = fileName, UserId = AppFixture.AliceId, LogFor = LogForEnum.Start, Timestamp = DateTime.Now, Activity = "a" };
            File.WriteAllText(path, EncryptionDecryptionHelper.Encrypt(JsonSerializer.Serialize(log)));
            return path;
        }
        var rejected = Write("../rejected"); // the stand-in refuses a file name with a folder in it
        await Task.Delay(50); // older, so it goes in the first batch of ten
        // Ten accepted logs are written after the rejected one. With batches of ten, the first
        // batch holds the rejected log and nine accepted ones, and the tenth accepted log falls
        // into a second batch. Its deletion shows that a rejection does not stop later batches.
        var accepted = Enumerable.Range(0, 10).Select(_ => Write("accepted-" + Guid.NewGuid().ToString("N"))).ToList();
        try
        {
            // Waits past the three-second age limit so that all eleven files are old enough to
            // send.
            await Task.Delay(3500);
            await Program.Services.GetRequiredService<ITrackerLogService>().SendTrackerLogDataToServerAsync(AppFixture.AliceId);

            Assert.All(accepted, f => Assert.False(File.Exists(f)));
            Assert.True(File.Exists(rejected));
        }
        finally
        {
            // Only the rejected file needs removing, since the accepted ones are expected to be
            // gone after the sync.
            File.Delete(rejected);
        }
    }

    [Fact]
    public async Task Idle_past_the_idle_time_switches_tracking_to_idle_and_input_switches_it_back()
    {
        // The real idle reader is kept so that the finally block can restore it.
        var readIdleTime = IdleTimeDetectionHelper.ReadIdleTime;
        _app.OnUi(() => Program.Services.GetRequiredService<DashboardViewModel>());
        var main = MainViewModel();
        var before = LogsNow();
        // Screenshot logs are dropped, so only the state-change kinds are compared, in timestamp
        // order.
        List<LogForEnum> Kinds() => NewLogs(before).Select(l => l.Log.LogFor).Where(k => k != LogForEnum.SaveScreenShot).ToList();
        try
        {
            // A reported idle time of one hour makes the idle check fire after start. Switching to
            // idle writes a Stop and then a WorkingIdle after the Start.
            IdleTimeDetectionHelper.ReadIdleTime = () => TimeSpan.FromHours(1);
            await main.StartTracker();
            await WaitFor(() => Kinds().Contains(LogForEnum.WorkingIdle));
            Assert.Equal([LogForEnum.Start, LogForEnum.Stop, LogForEnum.WorkingIdle], Kinds());

            // Zero idle counts as fresh input. The tracker writes a second WorkingIdle and then a
            // Start, five kinds in all, and is running again.
            IdleTimeDetectionHelper.ReadIdleTime = () => TimeSpan.Zero;
            await WaitFor(() => Kinds().Count == 5);
            Assert.Equal([LogForEnum.Start, LogForEnum.Stop, LogForEnum.WorkingIdle, LogForEnum.WorkingIdle, LogForEnum.Start], Kinds());
            Assert.True(SharedTimer.IsStart);
        }
        finally
        {
            IdleTimeDetectionHelper.ReadIdleTime = readIdleTime;
            // Tracking is stopped with the current mode's stop kind even if an assert failed.
            await main.StopTracker(SharedTimer.GetLogforEnumForStopTimer());
        }
    }

    [Fact]
    public async Task No_on_the_activity_popup_stops_tracking_except_on_a_zero_click_tenant()
    {
        var main = MainViewModel();
        try
        {
            // Each round starts tracking and answers No. IsStart must then equal the zero-click
            // flag: still tracking when the flag is true, stopped when it is false.
            foreach (var zeroClick in new[] { true, false })
            {
                SharedTimer.isZeroClickEnable = zeroClick;
                await main.StartTracker();
                AnswerActivityPopup(main, "No");
                Assert.Equal(zeroClick, SharedTimer.IsStart);
            }
        }
        finally
        {
            // The flag is reset, and tracking is stopped if a round left it running.
            SharedTimer.isZeroClickEnable = false;
            if (SharedTimer.IsStart) await main.StopTracker(SharedTimer.GetLogforEnumForStopTimer());
        }
    }

    /// <summary>
    /// Clicks a button of the activity popup. The message box needs the desktop lifetime that the
    /// program runs in and a headless session lacks, so one is put in for the popup's time.
    /// </summary>
    private void AnswerActivityPopup(MainWindowViewModel main, string answer) => _app.OnUi(async () =>
    {
        // A class handler on WindowOpenedEvent captures the next window that opens. Disposing the
        // subscription removes the handler when the method ends.
        Window box = null;
        using var opened = Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (window, _) => box = (Window)window);
        // _applicationLifetime is a non-public field of Avalonia's Application. It is set by
        // reflection and cleared to null again in the finally block.
        var lifetime = typeof(Application).GetField("_applicationLifetime", BindingFlags.NonPublic | BindingFlags.Instance)!;
        lifetime.SetValue(Application.Current, new ClassicDesktopStyleApplicationLifetime());
        try
        {
            // The popup is started first and awaited only after the click, so the box is open when
            // its buttons are searched.
            var popup = main.ShowActivityPopUp();
            await WaitFor(() => box != null);
            // Exactly one button's content must equal the answer text. Its command is run directly
            // with its parameter.
            var button = box.GetLogicalDescendants().OfType<Button>().Single(b => b.Content as string == answer);
            button.Command!.Execute(button.CommandParameter);
            await popup;
        }
        finally
        {
            lifetime.SetValue(Application.Current, null);
        }
        // OnUi is given a task with a result; the value true is not used.
        return true;
    });

    [Fact]
    public void Idle_counts_from_the_tenant_idle_time_and_only_in_the_modes_it_allows()
    {
        var readIdleTime = IdleTimeDetectionHelper.ReadIdleTime;
        // With IdleTimeEnum.two, 119 seconds is not idle and 2 minutes is, so the threshold is 120
        // seconds and reaching it counts. Private mode never counts as idle because IsPrivateIdle
        // is false, while Meeting mode does because IsMeetingIdle is true.
        var settings = new TrackerSettingsDto { IdleTime = IdleTimeEnum.two, IsPrivateIdle = false, IsMeetingIdle = true };
        try
        {
            IdleTimeDetectionHelper.ReadIdleTime = () => TimeSpan.FromSeconds(119);
            Assert.False(IdleTimeDetectionHelper.CheckSystemIsIdle(settings, LogForEnum.Working));

            IdleTimeDetectionHelper.ReadIdleTime = () => TimeSpan.FromMinutes(2);
            Assert.True(IdleTimeDetectionHelper.CheckSystemIsIdle(settings, LogForEnum.Working));
            Assert.False(IdleTimeDetectionHelper.CheckSystemIsIdle(settings, LogForEnum.Private));
            Assert.True(IdleTimeDetectionHelper.CheckSystemIsIdle(settings, LogForEnum.Meeting));
        }
        finally
        {
            IdleTimeDetectionHelper.ReadIdleTime = readIdleTime;
        }
    }

    [Fact]
    public void Stopping_takes_the_stop_kind_of_the_current_mode()
    {
        try
        {
            // Each mode maps to its own stop kind: Private to StopAsPrivate, Meeting to
            // StopAsInMeeting, and Working to Stop.
            SharedTimer.CurrentAppMode = LogForEnum.Private;
            Assert.Equal(LogForEnum.StopAsPrivate, SharedTimer.GetLogforEnumForStopTimer());
            SharedTimer.CurrentAppMode = LogForEnum.Meeting;
            Assert.Equal(LogForEnum.StopAsInMeeting, SharedTimer.GetLogforEnumForStopTimer());
            SharedTimer.CurrentAppMode = LogForEnum.Working;
            Assert.Equal(LogForEnum.Stop, SharedTimer.GetLogforEnumForStopTimer());
        }
        finally
        {
            // Working mode is put back for the tests that follow.
            SharedTimer.CurrentAppMode = LogForEnum.Working;
        }
    }
}
