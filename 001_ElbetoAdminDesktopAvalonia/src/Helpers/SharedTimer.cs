/*
 * The tracker's state, shared by every view: whether tracking runs, in which mode and for which
 * activity and project. Start and Stop switch the state, write a tracker log through the
 * registered writer and raise TrackerStateChanged. While tracking runs a loop captures the screen
 * every TimeInterval of the tenant's settings (minutes, or seconds when the server is on
 * localhost), keeps the image as LatestCapturedImageBytes, logs it and raises LatestImageChanged.
 * It also holds the day's attentiveness slots and the update flag.
 */
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Enums;
using Elbeto.Admin.Desktop.Avalonia.Common;

namespace Elbeto.Admin.Desktop.Avalonia.Helpers;

public static class SharedTimer
{
    public static TrackerSettingsDto? _trackerSettings;
    public static bool isSystemLock;
    public static bool isZeroClickEnable;
    public static long userId;

    /// <summary>Writes the tracker logs; set by the main window's view model.</summary>
    public static TrackerlogDataOperation? TrackerLogWriter { get; set; }

    public static event Action? LatestImageChanged;
    public static event Action? TrackerStateChanged;
    public static event Action? UpdateDetected;
    public static event Action? SessionReset;

    public static string Activity { get; set; } = "";
    public static int? ProjectId { get; set; }
    public static bool IsStart { get; private set; }
    public static bool IsActivityPopupOpen { get; set; }
    public static DateTime? LastActivityPopupShown { get; set; }
    public static DateTime AttentivenessPopupShownAt { get; set; }
    public static List<DateTime> RandomTimeSlots { get; set; } = [];
    public static bool IsUpdateAvailable { get; private set; }

    /// <summary>Windows only; this agent fills LatestCapturedImageBytes instead.</summary>
    public static System.Drawing.Image? LatestCapturedImage { get; private set; }
    public static byte[]? LatestCapturedImageBytes { get; private set; }

    private static LogForEnum _currentAppMode = LogForEnum.Working;
    private static CancellationTokenSource? _captureLoop;

    /// <summary>A change of mode while tracking is logged with the new mode.</summary>
    public static LogForEnum CurrentAppMode
    {
        get => _currentAppMode;
        set
        {
            if (_currentAppMode == value) return;
            _currentAppMode = value;
            if (IsStart) _ = WriteLogAsync(value, null);
        }
    }

    /// <summary>
    /// Starts tracking in a mode (Working, Private, Meeting), which becomes the current mode, or in
    /// one of their idle kinds, which leaves the current mode as it is.
    /// </summary>
    public static async Task Start(LogForEnum mode)
    {
        if (mode is LogForEnum.Working or LogForEnum.Private or LogForEnum.Meeting)
            _currentAppMode = mode;
        IsStart = true;
        await WriteLogAsync(mode switch
        {
            LogForEnum.Working => LogForEnum.Start,
            LogForEnum.Private => LogForEnum.StartAsPrivate,
            LogForEnum.Meeting => LogForEnum.StartAsInMeeting,
            _ => mode
        }, null);
        StartCaptureLoop();
        TrackerStateChanged?.Invoke();
    }

    /// <summary>Stops tracking; a mode given as the kind is logged as that mode's stop.</summary>
    public static async Task Stop(LogForEnum kind)
    {
        IsStart = false;
        _captureLoop?.Cancel();
        _captureLoop = null;
        await WriteLogAsync(kind switch
        {
            LogForEnum.Working => LogForEnum.Stop,
            LogForEnum.Private => LogForEnum.StopAsPrivate,
            LogForEnum.Meeting => LogForEnum.StopAsInMeeting,
            _ => kind
        }, null);
        TrackerStateChanged?.Invoke();
    }

    public static LogForEnum GetLogforEnumForStopTimer() => CurrentAppMode switch
    {
        LogForEnum.Private => LogForEnum.StopAsPrivate,
        LogForEnum.Meeting => LogForEnum.StopAsInMeeting,
        _ => LogForEnum.Stop
    };

    /// <summary>
    /// Today's attentiveness slots: the shift from now is cut into ShowQuestionPopupCount equal
    /// parts, with one random moment in each.
    /// </summary>
    public static void GetRandomTimePerSlot()
    {
        var settings = _trackerSettings?.UserAttentivenessSettings;
        int count = (int)(settings?.ShowQuestionPopupCount ?? 0);
        if (count <= 0)
        {
            RandomTimeSlots = [];
            return;
        }
        var start = DateTime.Now;
        var part = TimeSpan.FromHours((int)settings!.UserShiftHours) / count;
        RandomTimeSlots = Enumerable.Range(0, count)
            .Select(i => start + part * i + part * Random.Shared.NextDouble())
            .Select(t => new DateTime(t.Ticks - t.Ticks % TimeSpan.TicksPerSecond, t.Kind))
            .ToList();
    }

    /// <summary>True while tracking when a slot has come and no question is on screen.</summary>
    public static bool ShouldShowUserAttentivenessPopup()
    {
        var settings = _trackerSettings?.UserAttentivenessSettings;
        if (!IsStart || settings?.IsUserAttentivenessEnabled != true) return false;
        var now = DateTime.Now;
        bool popupOpen = (now - AttentivenessPopupShownAt).TotalSeconds < (int)settings.DisappearQuestionPopupTime;
        return !popupOpen && RandomTimeSlots.Any(slot => slot <= now);
    }

    /// <summary>Drops the slots within a minute of the given time, as the tracker store does.</summary>
    public static void RemoveUserAttentivenessUsedSlot(DateTime usedSlot)
    {
        RandomTimeSlots = RandomTimeSlots.Where(slot => Math.Abs((usedSlot - slot).TotalSeconds) > 60).ToList();
    }

    public static void ClearCapturedImages()
    {
        LatestCapturedImage = null;
        LatestCapturedImageBytes = null;
        LatestImageChanged?.Invoke();
    }

    public static void MarkUpdateAvailable()
    {
        IsUpdateAvailable = true;
        UpdateDetected?.Invoke();
    }

    /// <summary>Forgets the signed-in user's tracker state after logout.</summary>
    public static void ResetSession()
    {
        _captureLoop?.Cancel();
        _captureLoop = null;
        IsStart = false;
        userId = 0;
        _trackerSettings = null;
        isZeroClickEnable = false;
        isSystemLock = false;
        Activity = "";
        ProjectId = null;
        _currentAppMode = LogForEnum.Working;
        IsActivityPopupOpen = false;
        LastActivityPopupShown = null;
        RandomTimeSlots = [];
        ClearCapturedImages();
        SessionReset?.Invoke();
    }

    private static TimeSpan CaptureInterval()
    {
        int interval = (int)(_trackerSettings?.TimeInterval ?? TimeIntervalEnum.five);
        return Miscellaneous.GetBaseUrl().Contains("localhost", StringComparison.OrdinalIgnoreCase)
            ? TimeSpan.FromSeconds(interval)
            : TimeSpan.FromMinutes(interval);
    }

    private static void StartCaptureLoop()
    {
        if (_captureLoop != null) return;
        var loop = _captureLoop = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            try
            {
                while (!loop.IsCancellationRequested)
                {
                    await Task.Delay(CaptureInterval(), loop.Token);
                    var image = ScreenCaptureHelper.CaptureScreen((int)(_trackerSettings?.ImageQuality ?? ImageQualityEnum.eighty));
                    if (image == null || loop.IsCancellationRequested) continue;
                    LatestCapturedImageBytes = image;
                    LatestImageChanged?.Invoke();
                    await WriteLogAsync(LogForEnum.SaveScreenShot, image);
                }
            }
            catch (OperationCanceledException)
            {
            }
        });
    }

    private static Task WriteLogAsync(LogForEnum logFor, byte[]? image) =>
        TrackerLogWriter?.WriteTrackerLogAsync(logFor, image) ?? Task.CompletedTask;
}
