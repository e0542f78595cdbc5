/*
 * Input for one activity log entry: the active app, window and browser URL, machine and IP
 * details, an optional screenshot as bytes, and the user, project and timestamp.
 */
namespace Elbeto.Admin.Desktop.Avalonia.Models.TrackerLog;

using System;
using Elbeto.Admin.Base.Enums;

public class InsertTrackerLogInputModel
{
    public string FileName { get; set; }

    public string Activity { get; set; }

    /// <summary>
    /// Starts as UNKNOWN unless a caller sets the app type.
    /// </summary>
    public AppTypeEnum Type { get; set; } = AppTypeEnum.UNKNOWN;

    public string MachineName { get; set; }

    public string LocalIP { get; set; }

    public string PublicIP { get; set; }

    public byte[] ImageFileBytes { get; set; }

    public DateTime Timestamp { get; set; }

    public long UserId { get; set; }

    public int ProjectId { get; set; }

    public LogForEnum LogFor { get; set; }

    public string ActiveScreenInfo { get; set; }

    public string ActiveScreenAppName { get; set; }

    public string BrowserUrl { get; set; }

    /// <summary>
    /// Nullable ids, so an unset value stays null rather than 0.
    /// </summary>
    public int? AppId { get; set; }

    public int? AppUrlId { get; set; }

    public string SystemUuid { get; set; }

    public string OSPlatform { get; set; }
}
