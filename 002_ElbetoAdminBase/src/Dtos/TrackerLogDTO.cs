/*
 * One tracker log entry (a start, stop, mode change or capture) as it is written, encrypted, into a
 * .trkd file and later uploaded in batches. FileName names the record in the batch answer.
 */
using Elbeto.Admin.Base.Enums;

namespace Elbeto.Admin.Base.Dtos
{
    public class TrackerLogDTO
    {
        public string FileName { get; set; }
        public string Activity { get; set; }
        public AppTypeEnum Type { get; set; } = AppTypeEnum.UNKNOWN;
        public string MachineName { get; set; }
        public string LocalIP { get; set; }
        public string PublicIP { get; set; }
        /// <summary>The screenshot as PNG or JPEG bytes; null for entries without one.</summary>
        public byte[]? FileBytes { get; set; }
        public DateTime Timestamp { get; set; }
        public long UserId { get; set; }
        public int? ProjectId { get; set; }
        public LogForEnum LogFor { get; set; }
        public string ActiveScreenInfo { get; set; }
        public string ActiveScreenAppName { get; set; }
        public string BrowserUrl { get; set; }
        public int? AppId { get; set; }
        public int? AppUrlId { get; set; }
        public string SystemUuid { get; set; }
        public string OSPlatform { get; set; }
    }

    /// <summary>The server's answer for one entry of a tracker-log batch.</summary>
    public class TrackerLogBatchItemResultDto
    {
        public string FileName { get; set; }
        public bool IsSuccess { get; set; }
    }

    /// <summary>What one batch upload gives back: the files the server took and those it refused.</summary>
    public class TrackerLogBatchResult
    {
        public bool IsSuccess { get; set; }
        public IEnumerable<string> SuccessfulFilePaths { get; set; } = [];
        public IEnumerable<string> FailedFilePaths { get; set; } = [];
    }
}
