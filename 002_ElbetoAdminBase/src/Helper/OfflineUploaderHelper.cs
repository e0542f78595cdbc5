/*
 * Finds the encrypted .trkd tracker logs under one folder and uploads them in batches to the
 * server's batch tracker-log route. The server answers per entry by file name, which is mapped back
 * to the file paths the caller keyed the batch by. The program creates two uploaders over nested
 * folders, so a process-wide claim set keeps one file from being sent by both at once. Start runs
 * one upload pass of the signed-in user's pending files in the background.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Text.Json;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Services;

namespace Elbeto.Admin.Base.Helper;

public class OfflineUploaderHelper
{
    private static readonly ConcurrentDictionary<string, byte> _inFlight = new();
    /// <summary>A file younger than this may still be being written.</summary>
    private static readonly TimeSpan _settleTime = TimeSpan.FromSeconds(3);
    private readonly string _baseDirectory;

    public OfflineUploaderHelper(string baseDirectory)
    {
        _baseDirectory = baseDirectory;
    }

    public void Start()
    {
        _ = Task.Run(UploadPendingAsync);
    }

    /// <summary>Settled .trkd files under the folder that no upload has claimed, oldest first.</summary>
    public IEnumerable<string> GetAllTrkdFiles()
    {
        if (!Directory.Exists(_baseDirectory)) return [];
        var now = DateTime.Now;
        return Directory.GetFiles(_baseDirectory, "*.trkd", SearchOption.AllDirectories)
            .Where(f => now - File.GetCreationTime(f) > _settleTime && !_inFlight.ContainsKey(f))
            .OrderBy(File.GetCreationTime)
            .ToList();
    }

    /// <summary>
    /// Sends the entries this uploader can claim in one encrypted post. IsSuccess is false when the
    /// server did not answer; entries another uploader holds are left out of both lists.
    /// </summary>
    public async Task<TrackerLogBatchResult> SendBatchToServerAsync(Dictionary<string, TrackerLogDTO> batch, int batchNumber)
    {
        var claimed = batch.Where(kv => _inFlight.TryAdd(kv.Key, 0)).ToList();
        try
        {
            if (claimed.Count == 0) return new TrackerLogBatchResult { IsSuccess = true };

            var pathByName = new Dictionary<string, string>();
            foreach (var (path, log) in claimed)
            {
                if (string.IsNullOrWhiteSpace(log.FileName)) log.FileName = Path.GetFileNameWithoutExtension(path);
                pathByName[log.FileName] = path;
            }

            var url = CommonConsts.IsAvalonia ? ApiUrlHelper.AvaloniaUrls.TrackerLog.BatchTrackerLogAPI : ApiUrlHelper.BatchTrackerLogAPI;
            var response = await APIRequestHelper.PostAPI(claimed.Select(kv => kv.Value).ToList(), url, $"Tracker log batch {batchNumber} failed");
            if (response.StatusCode != HttpStatusCode.OK) return new TrackerLogBatchResult { IsSuccess = false };

            var items = JsonSerializer.Deserialize<ApiResponseWrapper<List<TrackerLogBatchItemResultDto>>>(
                await response.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })?.Result ?? [];
            var accepted = items.Where(i => i.IsSuccess && pathByName.ContainsKey(i.FileName)).Select(i => pathByName[i.FileName]).ToHashSet();

            LoggerService.LogToDesktopAuditFile($"Tracker log batch {batchNumber}: {accepted.Count} of {claimed.Count} accepted.");
            return new TrackerLogBatchResult
            {
                IsSuccess = true,
                SuccessfulFilePaths = accepted.ToList(),
                FailedFilePaths = pathByName.Values.Where(p => !accepted.Contains(p)).ToList()
            };
        }
        catch (Exception ex) when (ex is JsonException or IOException)
        {
            LoggerService.LogToDesktopAuditFile($"Tracker log batch {batchNumber} failed", ex);
            return new TrackerLogBatchResult { IsSuccess = false };
        }
        finally
        {
            foreach (var kv in claimed) _inFlight.TryRemove(kv.Key, out _);
        }
    }

    private async Task UploadPendingAsync()
    {
        try
        {
            if (CommonConsts.UserId == 0 || !await InternetCheckerHelper.CheckFullInternetConnectionAsync()) return;

            var pending = new Dictionary<string, TrackerLogDTO>();
            foreach (var file in GetAllTrkdFiles())
            {
                var json = EncryptionDecryptionHelper.Decrypt(File.ReadAllText(file));
                if (string.IsNullOrEmpty(json)) continue;
                var log = JsonSerializer.Deserialize<TrackerLogDTO>(json);
                if (log?.UserId == CommonConsts.UserId) pending[file] = log;
            }

            int batchNumber = 1;
            foreach (var chunk in pending.Chunk(10))
            {
                var result = await SendBatchToServerAsync(chunk.ToDictionary(kv => kv.Key, kv => kv.Value), batchNumber++);
                foreach (var path in result.SuccessfulFilePaths) File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            LoggerService.LogToDesktopAuditFile("Offline upload failed", ex);
        }
    }
}
