/*
 * Keeps per-day tracker values in one SQLite table keyed by a yyyy-MM-dd date string: the tracked
 * time, the last log-sync time and a JSON list of attention-check slots. Every read looks only at
 * today's local row, so values stored under another date are never returned.
 * GetTrackedTimeForToday also acts as the day rollover. When today's row has no tracked time, it
 * removes the rows of other days and seeds today's zero, keeping today's sync time and slots, and
 * AddOrUpdateTrackedTime calls it before adding time. Each method catches and logs its own errors,
 * and the getters return zero, null or an empty list instead of throwing.
 */
namespace Elbeto.Admin.Desktop.Avalonia.Repository;

using System.Text.Json;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;

public class TrackerRepository : ITrackerRepository, IDbOnlyService
{
    private readonly ISQLiteService _db;
    private readonly ILoggerService _logger;
    /// <summary>
    /// Name of the single table every method here reads and writes; some writes spell the same name
    /// as a string literal instead.
    /// </summary>
    private const string Table = "TrackerProperties";

    public TrackerRepository(ISQLiteService db, ILoggerService logger)
    {
        this._db = db ?? throw new ArgumentNullException(nameof(db));
        this._logger = logger ?? throw new ArgumentNullException(nameof(logger));

        this._logger.Logger.Info("Initializing TrackerRepository and creating TrackerProperties table.");
        // The table is ensured here, in the constructor, so every method can assume it exists
        // without checking first.
        this.CreateTrackerPropertiesTable();
    }

    // ✅ Always ensure table exists
    private void CreateTrackerPropertiesTable()
    {
        this._logger.Logger.Info("Creating table TrackerProperties if not exists.");
        // All four columns are TEXT: the date, the TimeSpan, the sync DateTime and the slot list
        // are all written as strings and parsed back on read.
        var columns = new Dictionary<string, string>
        {
            { "Date", "TEXT" },
            { "TrackedTime", "TEXT" },
            { "LastLogsSyncTime", "TEXT" },
            { "UserAttentivenessTimeSlots", "TEXT" },
        };

        this._db.CreateTable(Table, columns);
        this._logger.Logger.Info("TrackerProperties table creation ensured.");
    }

    public TimeSpan GetTrackedTimeForToday()
    {
        try
        {
            // DateTime.Now makes today the local calendar day, and this yyyy-MM-dd string is the
            // Date key every read and write in this class matches on.
            var todayDate = DateTime.Now.Date.ToString("yyyy-MM-dd");
            var records = this._db.GetByPredicate(
                Table,
                new List<string> { "TrackedTime" },
                "Date = @Date",
                new Dictionary<string, object> { { "Date", todayDate } }
            );


            // A missing row and a row whose TrackedTime is null both fall through to the reset
            // below. TimeSpan.ToString writes the constant format, e.g. 1 h 30 min as 01:30:00,
            // which TimeSpan.Parse reads back.
            if (records.Count > 0 && records[0].TryGetValue("TrackedTime", out var value) && value != null)
            {
                var timeSpan = TimeSpan.Parse(value.ToString());
                this._logger.Logger.Info($"[{nameof(this.GetTrackedTimeForToday)}] Found record: {timeSpan} for {todayDate}");
                return timeSpan;
            }

            this._logger.Logger.Warn($"[{nameof(this.GetTrackedTimeForToday)}] No record for today. Resetting table.");
            // Only the rows of other days go; a row for today that holds a sync time or slots but
            // no TrackedTime keeps them and gets a zero TrackedTime.
            this.ClearOtherDays(todayDate);
            this.UpsertTrackedTime(DateTime.Now.Date, TimeSpan.Zero);

            return TimeSpan.Zero;
        }
        catch (Exception ex)
        {
            this._logger.Logger.Error(ex, $"[{nameof(this.GetTrackedTimeForToday)}] Failed. Reason: {ex.Message}");
            this._logger.LogToDesktopAuditFile($"[{nameof(this.GetTrackedTimeForToday)}] Failed. Reason: {ex.Message}");
            // Zero is returned both for a fresh day and on any failure, so callers cannot tell the
            // two apart.
            return TimeSpan.Zero;
        }
    }

    /// <summary>
    /// Empties the whole table, today's row included; a failure is logged and swallowed, so callers
    /// such as the logout cleanup carry on with their next step.
    /// </summary>
    public void ClearTable()
    {
        try
        {
            this._db.Truncate(Table);
            this._logger.Logger.Warn($"[{nameof(this.ClearTable)}] All records cleared from 'TrackerProperties'.");
        }
        catch (Exception ex)
        {
            this._logger.Logger.Error(ex, $"[{nameof(this.ClearTable)}] Failed to clear '{Table}'. Reason: {ex.Message}");
            this._logger.LogToDesktopAuditFile($"[{nameof(this.ClearTable)}] Failed to clear '{Table}'. Reason: {ex.Message}");
        }
    }

    /// <summary>
    /// Removes the rows of every date but the given one.
    /// </summary>
    private void ClearOtherDays(string date)
    {
        foreach (var row in this._db.GetAll(Table, new List<string> { "Date" }).Where(r => r["Date"]?.ToString() != date))
            this._db.Delete(Table, new Dictionary<string, object> { { "Date", row["Date"] } });
    }

    /// <summary>
    /// Adds addedTime to the stored total. The date argument only supplies the Date key for the
    /// write; the total it adds to is always read from today's local row. Example: a stored
    /// 01:30:00 plus 00:05:00 writes 01:35:00.
    /// </summary>
    public void AddOrUpdateTrackedTime(DateTime date, TimeSpan addedTime)
    {
        try
        {
            var todayDate = date.Date;
            var existingTime = this.GetTrackedTimeForToday();

            // A zero total, whether it came from the reset in GetTrackedTimeForToday or from a row
            // that really holds 00:00:00, clears the other days' rows and writes a zero total for
            // the given date, keeping that date's sync time and slots.
            if (existingTime == TimeSpan.Zero)
            {
                this._logger.Logger.Warn($"[{nameof(this.AddOrUpdateTrackedTime)}] New day detected. Clearing table and starting at zero.");
                this.ClearOtherDays(todayDate.ToString("yyyy-MM-dd"));
                this.UpsertTrackedTime(todayDate, TimeSpan.Zero);
            }

            // The total is read again after the possible reset rather than reusing existingTime,
            // then the sum is written back under the same Date key.
            var updatedTime = this.GetTrackedTimeForToday() + addedTime;
            this.UpsertTrackedTime(todayDate, updatedTime);
            this._logger.Logger.Info($"[{nameof(this.AddOrUpdateTrackedTime)}] Date={todayDate:yyyy-MM-dd}, Added={addedTime}, Updated={updatedTime}");
        }
        catch (Exception ex)
        {
            this._logger.Logger.Error(ex, $"[{nameof(this.AddOrUpdateTrackedTime)}] Failed for Date={date:yyyy-MM-dd}. Reason: {ex.Message}");
            this._logger.LogToDesktopAuditFile($"[{nameof(this.AddOrUpdateTrackedTime)}] Failed for Date={date:yyyy-MM-dd}. Reason: {ex.Message}");
        }
    }

    /// <summary>
    /// date.ToString("yyyy-MM-dd") drops the time of day, so any DateTime on the same day maps to
    /// the same Date key; only Date and TrackedTime are passed to InsertOrUpdate.
    /// </summary>
    public void UpsertTrackedTime(DateTime date, TimeSpan trackedTime)
    {
        try
        {
            var trackedTimeRecord = new Dictionary<string, object>
            {
                { "Date", date.ToString("yyyy-MM-dd") },
                { "TrackedTime", trackedTime.ToString() }
            };

            this._db.InsertOrUpdate(Table, trackedTimeRecord, new List<string> { "Date" });
            this._logger.Logger.Info($"[{nameof(this.UpsertTrackedTime)}] Date={date:yyyy-MM-dd}, Time={trackedTime}");
        }
        catch (Exception ex)
        {
            this._logger.Logger.Error(ex, $"[{nameof(this.UpsertTrackedTime)}] Failed for Date={date:yyyy-MM-dd}. Reason: {ex.Message}");
            this._logger.LogToDesktopAuditFile($"[{nameof(this.UpsertTrackedTime)}] Failed for Date={date:yyyy-MM-dd}. Reason: {ex.Message}");
        }
    }

    /// <summary>
    /// Stores the sync time under today's local date, not the date part of syncTime, in the
    /// round-trip "o" format so GetLastLogsSyncTime can parse it back with full precision.
    /// </summary>
    public void InsertOrUpdateLastLogsSyncTime(DateTime syncTime)
    {
        try
        {
            var todayDate = DateTime.Now.Date.ToString("yyyy-MM-dd");

            var record = new Dictionary<string, object>
            {
                { "Date", todayDate },
                { "LastLogsSyncTime", syncTime.ToString("o") },
            };

            this._db.InsertOrUpdate(Table, record, new List<string> { "Date" });

            this._logger.Logger.Info($"[{nameof(this.InsertOrUpdateLastLogsSyncTime)}] Date={todayDate}, LastLogsSyncTime={syncTime:o}");
        }
        catch (Exception ex)
        {
            this._logger.Logger.Error(ex, $"[{nameof(this.InsertOrUpdateLastLogsSyncTime)}] Failed. Reason: {ex.Message}");
            this._logger.LogToDesktopAuditFile($"[{nameof(this.InsertOrUpdateLastLogsSyncTime)}] Failed. Reason: {ex.Message}");
        }
    }

    public DateTime? GetLastLogsSyncTime()
    {
        try
        {
            string todayDate = DateTime.Now.Date.ToString("yyyy-MM-dd");

            var records = this._db.GetByPredicate(
                Table,
                new List<string> { "LastLogsSyncTime" },
                "Date = @Date",
                new Dictionary<string, object> { { "Date", todayDate } }
            );

            // Only today's row is read, so a sync saved on an earlier day gives null; a missing
            // value and any failure also give null.
            if (records.Count > 0 && records[0].TryGetValue("LastLogsSyncTime", out var value) && value != null)
            {
                return DateTime.Parse(value.ToString());
            }

            return null;
        }
        catch (Exception ex)
        {
            this._logger.Logger.Error(ex, $"[{nameof(this.GetLastLogsSyncTime)}] Failed. Reason: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Replaces today's whole slot list with the given one, serialized as a JSON array of DateTime
    /// values; an empty list is stored as [] and reads back as empty.
    /// </summary>
    public void SaveUserAttentivenessTimeSlots(List<DateTime> timeSlots)
    {
        try
        {
            var todayDate = DateTime.Now.Date.ToString("yyyy-MM-dd");
            var serialized = JsonSerializer.Serialize(timeSlots);

            var record = new Dictionary<string, object>
        {
            { "Date", todayDate },
            { "UserAttentivenessTimeSlots", serialized },
        };

            this._db.InsertOrUpdate(Table, record, new List<string> { "Date" });

            this._logger.Logger.Info($"[{nameof(this.SaveUserAttentivenessTimeSlots)}] Saved {timeSlots.Count} time slots.");
        }
        catch (Exception ex)
        {
            this._logger.Logger.Error(ex, $"[{nameof(this.SaveUserAttentivenessTimeSlots)}] Failed. Reason: {ex.Message}");
        }
    }

    public List<DateTime> GetUserAttentivenessTimeSlots()
    {
        try
        {
            var todayDate = DateTime.Now.Date.ToString("yyyy-MM-dd");
            var records = this._db.GetByPredicate(
                Table,
                new List<string> { "UserAttentivenessTimeSlots" },
                "Date = @Date",
                new Dictionary<string, object> { { "Date", todayDate } }
            );

            if (records.Count == 0 ||
                !records[0].TryGetValue("UserAttentivenessTimeSlots", out var value) ||
                value == null ||
                string.IsNullOrWhiteSpace(value.ToString()))
            {
                // 👉 DO NOT log here → otherwise it spams forever
                return new List<DateTime>();
            }

            // A stored JSON null deserializes to null and becomes an empty list here; malformed
            // JSON throws and is caught below.
            return JsonSerializer.Deserialize<List<DateTime>>(value.ToString()) ?? new List<DateTime>();
        }
        catch (Exception ex)
        {
            this._logger.Logger.Error(ex, $"[{nameof(this.GetUserAttentivenessTimeSlots)}] Failed. Reason: {ex.Message}");
            return new List<DateTime>();
        }
    }

    /// <summary>
    /// Reads today's slots, drops every slot within 60 seconds of usedSlot on either side, sorts
    /// the rest and writes them back. Example: a used 10:00:00 removes 09:59:30 (30 s away) but
    /// keeps 10:01:00, since exactly 60 s is not more than 60.
    /// </summary>
    public void RemoveUsedUserAttentivenessSlots(DateTime usedSlot)
    {
        try
        {
            var todayDate = DateTime.Now.Date.ToString("yyyy-MM-dd");
            var existing = this.GetUserAttentivenessTimeSlots();
            // An empty list, including the one returned after a read failure, leaves the stored
            // value untouched.
            if (existing == null || existing.Count == 0)
            {
                return;
            }

            var updatedSlots = existing
                .Where(slot => Math.Abs((usedSlot - slot).TotalSeconds) > 60)
                .OrderBy(t => t)
                .ToList();

            var serialized = JsonSerializer.Serialize(updatedSlots);

            var record = new Dictionary<string, object>
        {
            { "Date", todayDate },
            { "UserAttentivenessTimeSlots", serialized },
        };

            this._db.InsertOrUpdate(Table, record, new List<string> { "Date" });

            this._logger.Logger.Info($"[{nameof(this.RemoveUsedUserAttentivenessSlots)}] Removed slot {usedSlot}, Remaining {updatedSlots.Count}");
        }
        catch (Exception ex)
        {
            this._logger.Logger.Error(ex, $"[{nameof(this.RemoveUsedUserAttentivenessSlots)}] Failed. Reason: {ex.Message}");
        }
    }
}
