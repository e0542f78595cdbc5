/*
 * Persists tracker settings as text name and value rows and rebuilds a TrackerSettingsDto from
 * them. SaveSettings flattens the DTO into one upserted row per setting, matched on the setting
 * name. Enum members are stored as their integer values and flags as their ToString text.
 * GetSettings reads every row into a dictionary and parses each known name back, falling back to
 * 0, false or an empty string when a value is missing or cannot be parsed. The setting names in
 * SaveSettings and GetSettings must match, because a name written by one and not read by the other
 * is lost.
 */
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Enums;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;

namespace Elbeto.Admin.Desktop.Avalonia.Repository;

public class SettingRepository : ISettingRepository, IDbOnlyService
{
    private readonly ISQLiteService _db;
    private readonly ILoggerService _logger;
    private string DesktopSettingTableName = DesktopTrackerVariable.DesktopSettingsTable;
    /// <summary>
    /// Used by GetSettings; GetLastSyncTime passes its own field list.
    /// </summary>
    private List<string> ColumnList = new()
    {
        "Name",
        "Value"
    };

    public SettingRepository(ISQLiteService db, ILoggerService logger)
    {
        _db = db;
        _logger = logger;

        _logger.Logger.Info("Initializing SettingRepository — ensuring settings table exists.");
        CreateDesktopSettingTable();
    }

    private void CreateDesktopSettingTable()
    {
        try
        {
            _logger.Logger.Info("Creating Desktop Settings table if not exists.");

            var schema = new Dictionary<string, string>
            {
                ["Name"] = "TEXT",
                ["Value"] = "TEXT"
            };

            _db.CreateTable(DesktopSettingTableName, schema);
            _logger.Logger.Info("Desktop Settings table ensured.");
        }
        catch (Exception ex)
        {
            _logger.Logger.Error("Failed to create settings table: " + ex.Message);
            Console.WriteLine("Failed to create Users table: " + ex.Message);
        }
    }

    public void SaveSettings(TrackerSettingsDto? trackerSettingsDto)
    {
        if (trackerSettingsDto == null)
        {
            _logger.Logger.Warn("SaveSettings aborted — model was null.");
            return;
        }
        _logger.Logger.Info("Saving tracker settings to DB.");
        // Enums are cast to int so the stored text is a number that GetInt can parse back; storing
        // an enum's name instead would parse as nothing and read back as 0.
        SaveSetting("App.TenantManagement.TrackerSettings.IntervalTime", (int)trackerSettingsDto.TimeInterval);
        SaveSetting("App.TenantManagement.TrackerSettings.ImageQuality", (int)trackerSettingsDto.ImageQuality);
        SaveSetting("App.TenantManagement.TrackerSettings.TakeScreenshotFrom", (int)trackerSettingsDto.TakeScreenshotFrom);
        SaveSetting("App.TenantManagement.TrackerSettings.IdleTime", (int)trackerSettingsDto.IdleTime);
        // Flags are stored through bool.ToString() as "True" or "False", which GetYesNo later
        // reads with bool.TryParse.
        SaveSetting("App.TenantManagement.TrackerSettings.ShowScreenshotPopup", trackerSettingsDto.ShowScreenshotPopup);
        SaveSetting("App.TenantManagement.TrackerSettings.ActivityPopupTime", (int)trackerSettingsDto.ActivityPopupTime);
        SaveSetting("App.TenantManagement.TrackerSettings.RunOnStartup", trackerSettingsDto.RunOnStartup);
        SaveSetting("App.TenantManagement.TrackerSettings.IsPrivateIdle", trackerSettingsDto.IsPrivateIdle);
        SaveSetting("App.TenantManagement.TrackerSettings.IsMeetingIdle", trackerSettingsDto.IsMeetingIdle);
        SaveSetting("App.TenantManagement.TrackerSettings.IsZeroClick", trackerSettingsDto.IsZeroClick);

        // The attentiveness rows are written only when that object is present; otherwise any rows
        // from an earlier save stay in the table and GetSettings reads them back, or uses defaults
        // if none exist.
        if (trackerSettingsDto.UserAttentivenessSettings is { } ua)
        {
            SaveSetting("App.TenantManagement.TrackerSettings.IsUserAttentivenessEnabled", ua.IsUserAttentivenessEnabled);
            SaveSetting("App.TenantManagement.TrackerSettings.DisappearQuestionPopupTime", (int)ua.DisappearQuestionPopupTime);
            SaveSetting("App.TenantManagement.TrackerSettings.ShowQuestionPopupCount", (int)ua.ShowQuestionPopupCount);
            SaveSetting("App.TenantManagement.TrackerSettings.UserShiftHours", (int)ua.UserShiftHours);
            SaveSetting("App.TenantManagement.TrackerSettings.QuestionType", (int)ua.QuestionType);
        }

        // A null LastSyncTime reaches SaveSetting and is stored as an empty string.
        SaveSetting("App.TenantManagement.TrackerSettings.LastSyncTime", trackerSettingsDto.LastSyncTime);

        _logger.Logger.Info("Tracker settings saved successfully.");
    }

    private void SaveSetting(string name, object value)
    {
        // Every value becomes text for the TEXT column; null becomes an empty string, which the
        // readers treat as missing (0 from GetInt, No from GetYesNo, "" from GetString).
        var record = new Dictionary<string, object>
        {
            { "Name", name },
            { "Value", value?.ToString() ?? string.Empty }
        };
        // Matching on Name alone makes each save replace the previous value of a setting instead
        // of adding another row.
        _db.InsertOrUpdate(DesktopSettingTableName, record, new List<string> { "Name" });
    }

    public void ClearSettings()
    {
        _logger.Logger.Info("Clearing Desktop Settings table.");
        _db.Truncate(DesktopSettingTableName);
        _logger.Logger.Info("Desktop Settings table cleared.");
    }

    public TrackerSettingsDto? GetSettings()
    {
        _logger.Logger.Info("Fetching stored settings.");
        var rawSettings = _db.GetAll(DesktopSettingTableName, ColumnList);

        // Null rather than a default DTO tells the caller nothing has been saved, for example
        // after ClearSettings has run at logout.
        if (rawSettings == null || rawSettings.Count == 0)
        {
            _logger.Logger.Warn("No stored settings found.");
            return null;
        }

        var settings = new Dictionary<string, string>();
        foreach (var row in rawSettings)
        {
            var key = row["Name"]?.ToString();
            var val = row["Value"]?.ToString();
            // Rows with a blank name are skipped, and a name that appears twice keeps the last
            // value read.
            if (!string.IsNullOrWhiteSpace(key))
            {
                settings[key] = val;
            }
        }
        _logger.Logger.Info("Settings found in local DB.");

        // Each field falls back on its own: a stored IntervalTime of "abc" gives
        // (TimeIntervalEnum)0 while the other fields still load their saved values.
        var dto = new TrackerSettingsDto
        {
            TimeInterval = (TimeIntervalEnum)GetInt(settings, "App.TenantManagement.TrackerSettings.IntervalTime"),
            ImageQuality = (ImageQualityEnum)GetInt(settings, "App.TenantManagement.TrackerSettings.ImageQuality"),
            TakeScreenshotFrom = (TakeScreenshotFromEnum)GetInt(settings, "App.TenantManagement.TrackerSettings.TakeScreenshotFrom"),
            IdleTime = (IdleTimeEnum)GetInt(settings, "App.TenantManagement.TrackerSettings.IdleTime"),
            ShowScreenshotPopup = GetYesNo(settings, "App.TenantManagement.TrackerSettings.ShowScreenshotPopup").Equals("Yes", StringComparison.OrdinalIgnoreCase),
            ActivityPopupTime = (ActivityPopupTimeEnum)GetInt(settings, "App.TenantManagement.TrackerSettings.ActivityPopupTime"),
            RunOnStartup = GetYesNo(settings, "App.TenantManagement.TrackerSettings.RunOnStartup").Equals("Yes", StringComparison.OrdinalIgnoreCase),
            IsPrivateIdle = GetYesNo(settings, "App.TenantManagement.TrackerSettings.IsPrivateIdle").Equals("Yes", StringComparison.OrdinalIgnoreCase),
            IsMeetingIdle = GetYesNo(settings, "App.TenantManagement.TrackerSettings.IsMeetingIdle").Equals("Yes", StringComparison.OrdinalIgnoreCase),
            IsZeroClick = GetYesNo(settings, "App.TenantManagement.TrackerSettings.IsZeroClick").Equals("Yes", StringComparison.OrdinalIgnoreCase),
            LastSyncTime = GetString(settings, "App.TenantManagement.TrackerSettings.LastSyncTime"),
        };

        // The attentiveness object is always built, even when SaveSettings skipped it, so its
        // fields then hold 0 and false.
        dto.UserAttentivenessSettings = new UserAttentivenessSettingsDto
        {
            IsUserAttentivenessEnabled = GetYesNo(settings, "App.TenantManagement.TrackerSettings.IsUserAttentivenessEnabled").Equals("Yes", StringComparison.OrdinalIgnoreCase),
            DisappearQuestionPopupTime = (DisappearQuestionPopupTimeEnum)GetInt(settings, "App.TenantManagement.TrackerSettings.DisappearQuestionPopupTime"),
            ShowQuestionPopupCount = (ShowQuestionPopupCountEnum)GetInt(settings, "App.TenantManagement.TrackerSettings.ShowQuestionPopupCount"),
            UserShiftHours = (UserShiftHoursEnum)GetInt(settings, "App.TenantManagement.TrackerSettings.UserShiftHours"),
            QuestionType = (QuestionTypeEnum)GetInt(settings, "App.TenantManagement.TrackerSettings.QuestionType"),
        };

        _logger.Logger.Info("Settings retrieved successfully.");
        return dto;
    }

    private int GetInt(Dictionary<string, string> settings, string key, int defaultValue = 0)
    {
        // For example "15" gives 15, while a missing key, "" or "15.5" gives defaultValue, which
        // is 0 unless passed.
        return settings.TryGetValue(key, out var value) && int.TryParse(value, out var result) ? result : defaultValue;
    }

    private string GetString(Dictionary<string, string> settings, string key, string defaultValue = "")
    {
        // Returns the stored text unchanged, which is an empty string when a null was saved.
        return settings.TryGetValue(key, out var value) ? value : defaultValue;
    }

    private string GetYesNo(Dictionary<string, string> settings, string key)
    {
        // "True" in any casing gives Yes; "False", empty, missing or unparsable text gives No.
        // Callers compare the result with "Yes" to get the bool back.
        return settings.TryGetValue(key, out var value) &&
               bool.TryParse(value, out var result) && result ? "Yes" : "No";
    }

    public string GetLastSyncTime()
    {
        var fields = new List<string> { "Value" };

        // The time is the Value of the row SaveSettings names LastSyncTime; the table has no
        // LastSyncTime column.
        var record = _db.GetByPredicate(DesktopSettingTableName, fields, "[Name] = @Name",
            new Dictionary<string, object> { ["Name"] = "App.TenantManagement.TrackerSettings.LastSyncTime" }).FirstOrDefault();
        // Returns an empty string when no record comes back or the record has no Value entry.
        return record != null && record.TryGetValue("Value", out var value)
            ? value.ToString()!
            : string.Empty;
    }
}
