/*
 * Writes one tracker log (a start, stop, mode change or capture) as encrypted JSON into its own
 * .trkd file under the screenshot folder, one subfolder a day, where TrackerLogService and the
 * offline uploader pick it up. The entry carries the shared tracker state of that moment.
 */
using System.Runtime.InteropServices;
using System.Text.Json;
using Elbeto.Admin.Base;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Enums;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Base.OSLinux;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;

namespace Elbeto.Admin.Desktop.Avalonia.Helpers;

public class TrackerlogDataOperation
{
    private readonly ILoggerService _logger;
    private readonly string _rootFolderPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        DesktopTrackerVariable.ElbetoDesktopTrackerFolderParent,
        DesktopTrackerVariable.ScreenShotFolderName);
    private static readonly string? SystemUuid = OperatingSystem.IsLinux() ? LinuxSystemInformation.GetLinuxUuid() : null;

    public TrackerlogDataOperation(ILoggerService logger)
    {
        _logger = logger;
    }

    /// <summary>Returns the written file's path, or null when the entry could not be written.</summary>
    public async Task<string?> WriteTrackerLogAsync(LogForEnum logFor, byte[]? imageBytes)
    {
        try
        {
            var now = DateTime.Now;
            var (publicIp, localIp) = await IPHelper.GetIPsInParallelAsync();
            var log = new TrackerLogDTO
            {
                FileName = $"{now:yyyyMMddHHmmssfff}_{Guid.NewGuid():N}",
                Activity = SharedTimer.Activity,
                MachineName = CommonConsts.MachineName,
                LocalIP = localIp,
                PublicIP = publicIp,
                FileBytes = imageBytes,
                Timestamp = now,
                UserId = SharedTimer.userId,
                ProjectId = SharedTimer.ProjectId,
                LogFor = logFor,
                SystemUuid = SystemUuid,
                OSPlatform = RuntimeInformation.OSDescription
            };

            var folder = Path.Combine(_rootFolderPath, now.ToString("yyyy-MM-dd"));
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, log.FileName + ".trkd");
            await File.WriteAllTextAsync(path, EncryptionDecryptionHelper.Encrypt(JsonSerializer.Serialize(log)));
            _logger.Logger.Info($"Tracker log {logFor} written: {path}");
            return path;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.Logger.Error(ex, $"Tracker log {logFor} not written");
            return null;
        }
    }
}
