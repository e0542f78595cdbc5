/*
 * Attentiveness: today's slots spread over the shift and kept through the day's tracking, slots
 * missed while the app was closed posted as no-response, and a log kept locally after a failed post
 * sent again by the retry.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Enums;
using Elbeto.Admin.Desktop.Avalonia;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Tests;

[Collection("app")]
public class AttentivenessTests
{
    private readonly AppFixture _app = AppFixture.Instance;

    [Fact]
    public void Slots_fall_one_in_each_equal_part_of_the_shift()
    {
        // SharedTimer's settings and slots are static and seen by every test, so they are saved
        // here and put back in finally.
        var (settings, slots) = (SharedTimer._trackerSettings, SharedTimer.RandomTimeSlots);
        // Four questions over an eight-hour shift give four parts of two hours each.
        SharedTimer._trackerSettings = new TrackerSettingsDto
        {
            UserAttentivenessSettings = new() { IsUserAttentivenessEnabled = true, ShowQuestionPopupCount = ShowQuestionPopupCountEnum.Four, UserShiftHours = UserShiftHoursEnum.Eight }
        };
        try
        {
            var start = DateTime.Now.AddSeconds(-1); // slots are cut to whole seconds
            SharedTimer.GetRandomTimePerSlot();
            var end = DateTime.Now;

            // Slot i must fall in part i: for example, slot 1 lies between start + 2 h and end + 4
            // h.
            var part = TimeSpan.FromHours(2);
            Assert.Equal(4, SharedTimer.RandomTimeSlots.Count);
            for (int i = 0; i < 4; i++)
                Assert.InRange(SharedTimer.RandomTimeSlots[i], start + part * i, end + part * (i + 1));
        }
        finally
        {
            (SharedTimer._trackerSettings, SharedTimer.RandomTimeSlots) = (settings, slots);
        }
    }

    [Fact]
    public async Task Past_slots_are_posted_as_no_response_and_leave_the_slot_table()
    {
        // The session is validated first, so the posts made by the view model run for the
        // signed-in user.
        await Program.Services.GetRequiredService<MainWindowViewModel>().ValidateUserAsync();
        var tracker = Program.Services.GetRequiredService<ITrackerRepository>();
        // The slot table is saved now and restored in finally, so other tests see it as before.
        var saved = tracker.GetUserAttentivenessTimeSlots();
        // Times are cut to whole seconds so that they compare exactly with the stored slots and
        // with the server's copy; one slot is five minutes in the past and the other an hour
        // ahead.
        var missed = Seconds(DateTime.Now.AddMinutes(-5));
        var coming = Seconds(DateTime.Now.AddHours(1));
        tracker.SaveUserAttentivenessTimeSlots([missed, coming]);
        try
        {
            await Program.Services.GetRequiredService<UserAttentivenessViewModel>().RecoverMissedSlotsAsync();

            // Only the past slot reaches the server, marked as no response; the coming one is
            // neither posted nor removed.
            Assert.Contains(ServerLogs(), l => ShownAt(l) == missed && (int)l["answerType"] == (int)AnswerTypeEnum.NoResponse);
            Assert.DoesNotContain(ServerLogs(), l => ShownAt(l) == coming);
            Assert.Equal([coming], tracker.GetUserAttentivenessTimeSlots());
        }
        finally
        {
            tracker.SaveUserAttentivenessTimeSlots(saved);
        }
    }

    [Fact]
    public void Todays_slots_and_sync_time_outlive_the_days_first_tracked_second()
    {
        var tracker = Program.Services.GetRequiredService<ITrackerRepository>();
        var saved = tracker.GetUserAttentivenessTimeSlots();
        var slot = Seconds(DateTime.Now.AddHours(1));
        try
        {
            // A new day: the dashboard saves the slots and a sync stamps its time before the header reads the total.
            tracker.ClearTable();
            // After the table is cleared, the day starts with no tracked time, and only the slot
            // and the sync time are saved.
            tracker.SaveUserAttentivenessTimeSlots([slot]);
            tracker.InsertOrUpdateLastLogsSyncTime(DateTime.UtcNow);
            Assert.Equal(TimeSpan.Zero, tracker.GetTrackedTimeForToday());
            // The day's first tracked second is recorded here, after the slots and the sync time;
            // the asserts below check that recording it kept both.
            tracker.AddOrUpdateTrackedTime(DateTime.Now, TimeSpan.FromSeconds(1));

            Assert.Equal([slot], tracker.GetUserAttentivenessTimeSlots());
            Assert.NotNull(tracker.GetLastLogsSyncTime());
            Assert.Equal(TimeSpan.FromSeconds(1), tracker.GetTrackedTimeForToday());
        }
        finally
        {
            tracker.SaveUserAttentivenessTimeSlots(saved);
        }
    }

    [Fact]
    public async Task Retry_sends_a_kept_log_and_marks_it_submitted()
    {
        // As in the other posting tests, the session is validated first.
        await Program.Services.GetRequiredService<MainWindowViewModel>().ValidateUserAsync();
        var repository = Program.Services.GetRequiredService<IUserAttentivenessRepository>();
        var shownAt = Seconds(DateTime.Now.AddMinutes(-20));
        // With false as its second argument, the log is expected to be among the unsubmitted ones,
        // which is what the retry then picks up.
        repository.AddOrUpdate(new CreateUserAttentivenessLogDto
        {
            UserId = AppFixture.AliceId, QuestionShownAt = shownAt, AnswerType = AnswerTypeEnum.Wrong, TimeTaken = 7, ActivityType = LogForEnum.Working
        }, false);

        await Program.Services.GetRequiredService<UserAttentivenessViewModel>().RetryUnsubmittedLogsAsync();

        Assert.Contains(ServerLogs(), l => ShownAt(l) == shownAt && (int)l["answerType"] == (int)AnswerTypeEnum.Wrong && (int)l["timeTaken"] == 7);
        // After the retry, no unsubmitted log remains for alice, and the stored row has its flag
        // set to 1.
        Assert.Empty(repository.GetUnsubmittedLogs(AppFixture.AliceId));
        // Rows come back keyed by column name; Convert.ToInt32 accepts whatever numeric type the
        // store returns for the flag.
        Assert.Contains(repository.GetByUserId(AppFixture.AliceId), r => DateTime.Parse(r["QuestionShownAt"].ToString()) == shownAt && Convert.ToInt32(r["IsSubmited"]) == 1);
    }

    /// <summary>
    /// Drops the ticks below one second and keeps the Kind: 12:00:05.730 becomes 12:00:05.000.
    /// </summary>
    private static DateTime Seconds(DateTime t) => new(t.Ticks - t.Ticks % TimeSpan.TicksPerSecond, t.Kind);

    /// <summary>
    /// The server's time is read as a DateTimeOffset and turned into local time, so it compares
    /// with the local times the test built.
    /// </summary>
    private static DateTime ShownAt(JsonNode log) => log["questionShownAt"]!.GetValue<DateTimeOffset>().LocalDateTime;

    private JsonArray ServerLogs()
    {
        // The server keeps each user's logs in a file named after the user id; with no file yet,
        // an empty array is returned, so checks that expect no log still work before any post.
        var file = Path.Combine(_app.ServerDataDir, "attentiveness", $"{AppFixture.AliceId}.json");
        return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))!.AsArray() : [];
    }
}
