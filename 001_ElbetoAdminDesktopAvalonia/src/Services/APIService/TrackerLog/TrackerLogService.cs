/*
 * Uploads one user's encrypted .trkd activity files, which the offline uploader helper finds.
 * CollectAllTrackingDataAsync reads, decrypts and parses each file into a dictionary keyed by its
 * path. ProcessBatchesAsync then sends that dictionary in batches of ten through the helper,
 * deletes the files the server accepted and retries the ones it rejected. Because the file path is
 * the key throughout, the helper's successful and failed path lists map straight back to entries
 * and files on disk.
 */
using System.IO;
using System.Text.Json;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Desktop.Avalonia.Common;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.TrackerLog
{
    public class TrackerLogService : ITrackerLogService, IApiService
    {
        /// <summary>
        /// Supplies both the file list and the batch upload; this class makes no HTTP calls itself.
        /// </summary>
        private readonly OfflineUploaderHelper _offlineUploaderHelper;
        string rootfolderPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            DesktopTrackerVariable.ElbetoDesktopTrackerFolderParent,
            DesktopTrackerVariable.ScreenShotFolderName);

        public TrackerLogService(OfflineUploaderHelper offlineUploaderHelper)
        {
            _offlineUploaderHelper = offlineUploaderHelper;
        }

        /// <summary>
        /// Returns true when the leftover count from ProcessBatchesAsync is below the number
        /// collected or is zero. Returns false when nothing was collected, when nothing left the
        /// pending set, or when an exception escaped.
        /// </summary>
        public async Task<bool> SendTrackerLogDataToServerAsync(long userId)
        {
            bool hasSyncedAnyFile = false;
            try
            {

                var allTrackingData = await CollectAllTrackingDataAsync(userId);

                if (allTrackingData.Any())
                {
                    var (allSuccessful, remainingCount) = await ProcessBatchesAsync(allTrackingData);


                    if (allSuccessful)
                    {

                        hasSyncedAnyFile = true;
                    }
                    else
                    {
                        // The second value from ProcessBatchesAsync is the count still pending,
                        // not the count uploaded: with 25 collected and 3 left, 3 < 25 gives true;
                        // with 25 left the result stays false.
                        if (remainingCount < allTrackingData.Count)
                        {

                            hasSyncedAnyFile = true;
                        }
                    }
                }


            }
            catch (Exception)
            {
                return false;
            }
            return hasSyncedAnyFile;
        }

        /// <summary>
        /// Works on a copy, so the caller's dictionary is untouched; each pass takes the first
        /// batchSize entries, and the loop ends when nothing is pending or after 100 passes.
        /// </summary>
        private async Task<(bool success, int remainingCount)> ProcessBatchesAsync(Dictionary<string, TrackerLogDTO> allTrackingData, int batchSize = 10)
        {
            var remainingData = new Dictionary<string, TrackerLogDTO>(allTrackingData);
            var batchNumber = 1;
            while (remainingData.Any())
            {
                var currentBatch = remainingData.Take(batchSize).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                var batchResult = await _offlineUploaderHelper.SendBatchToServerAsync(currentBatch, batchNumber);

                if (batchResult.IsSuccess)
                {
                    if (batchResult.SuccessfulFilePaths.Any())
                    {

                        // A failed delete is swallowed so that one locked file does not stop the
                        // rest; that file simply stays on disk.
                        foreach (var filePath in batchResult.SuccessfulFilePaths)
                        {
                            try
                            {
                                if (File.Exists(filePath)) File.Delete(filePath);
                            }
                            catch {

                                // continue 

                            }
                        }
                    }

                    // When the server rejects some files, only the batch's accepted entries leave
                    // the pending set, so the next pass retries the rejected ones beside the rest;
                    // reported paths that are not keys here are ignored.
                    if (batchResult.FailedFilePaths.Any())
                    {
                        var failedData = new Dictionary<string, TrackerLogDTO>();
                        foreach (var failedPath in batchResult.FailedFilePaths)
                        {
                            if (remainingData.ContainsKey(failedPath)) failedData[failedPath] = remainingData[failedPath];
                        }
                        foreach (var item in currentBatch) if (!failedData.ContainsKey(item.Key)) remainingData.Remove(item.Key);
                    }
                    else
                    {
                        // With no failures, every entry of the batch is removed: for example, 25
                        // pending become 15, then 5, then 0 after three passes.
                        foreach (var item in currentBatch) remainingData.Remove(item.Key);
                    }
                }
                else
                {
                    // A failed batch removes nothing, so after a five-second pause the same
                    // entries are sent again; each retry still counts toward the 100-pass limit,
                    // which caps the total waiting at about 500 seconds.
                    await Task.Delay(5000);
                }
                batchNumber++;
                // If all batches of ten succeed on the first try, the 100 passes cover 1000
                // records; anything still pending after that is reported as not successful.
                if (batchNumber > 100) break;
            }
            // The second value is the number of entries still pending, which is zero on full
            // success.
            if (remainingData.Any())
            {
                return (false, remainingData.Count);
            }
            else
            {
                return (true, remainingData.Count);
            }
        }

        private async Task DeleteSuccessfulRecordFiles(List<string> successfulFilePaths)
        {
            if (!successfulFilePaths.Any()) return;
            try
            {
                int deletedCount = 0;
                int failedDeleteCount = 0;

                foreach (var filePath in successfulFilePaths)
                {
                    try
                    {
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                            deletedCount++;
                        }
                    }
                    catch (Exception)
                    {
                        failedDeleteCount++;
                    }
                }

                DeleteEmptyFolders(rootfolderPath);
            }
            catch (Exception)
            {
                // Ignore
            }
        }

        private void DeleteEmptyFolders(string path)
        {
            try
            {
                int deletedFolders = 0;
                string[] subDirectories = Directory.GetDirectories(path);

                foreach (string subDirectory in subDirectories)
                {
                    DeleteEmptyFolders(subDirectory);

                    try
                    {
                        if (!Directory.EnumerateFileSystemEntries(subDirectory).Any())
                        {
                            DateTime directoryCreationTime = Directory.GetCreationTime(subDirectory);
                            if ((DateTime.Now - directoryCreationTime).TotalDays >= 1)
                            {
                                Directory.Delete(subDirectory);
                                deletedFolders++;
                            }
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the upload set; any exception ends the scan, and whatever was collected so far is
        /// returned.
        /// </summary>
        private async Task<Dictionary<string, TrackerLogDTO>> CollectAllTrackingDataAsync(long userId)
        {
            var allTrackingData = new Dictionary<string, TrackerLogDTO>();
            int processedCount = 0;
            int errorCount = 0;

            try
            {
                var trackerFiles = _offlineUploaderHelper.GetAllTrkdFiles();

                foreach (var trackerFile in trackerFiles)
                {
                    // The connection is checked before every file; when it is lost the scan stops
                    // early and the remaining files are left untouched.
                    var hasFullInternet = await InternetCheckerHelper.CheckFullInternetConnectionAsync();
                    if (!hasFullInternet)
                    {
                        break;
                    }

                    var jsonData = ReadJsonFromFile(trackerFile);
                    // A file that is missing or can't be read yields null and is deleted, so it is
                    // not read again.
                    if (jsonData == null)
                    {
                        try
                        {
                            File.Delete(trackerFile);

                        }
                        catch
                        {
                            // continue
                        }

                        continue;
                    }

                    string decryptedData = EncryptionDecryptionHelper.Decrypt(jsonData);

                    // A file that fails to decrypt is skipped but kept on disk.
                    if (string.IsNullOrEmpty(decryptedData))
                    {
                        errorCount++;
                        continue;
                    }
                    var trackerLog = JsonSerializer.Deserialize<TrackerLogDTO>(decryptedData);

                    // An empty byte array becomes null, so code further on sees null rather than
                    // an empty array for a record without file data.
                    if (trackerLog.FileBytes != null && !trackerLog.FileBytes.Any())
                    {
                        trackerLog.FileBytes = null;
                    }
                    // Records that belong to another user are skipped and kept on disk, so only
                    // the given user's logs are uploaded here.
                    if (trackerLog?.UserId != userId)
                    {
                        errorCount++;
                        continue;
                    }

                    // The path key is what lets the batch results name the files to delete.
                    allTrackingData[trackerFile] = trackerLog;



                    processedCount++;
                }


            }
            catch (Exception)
            {
            }

            return allTrackingData;
        }
        private string[] GetAllTrkdFiles()
        {
            try
            {
                if (Directory.Exists(rootfolderPath))
                {
                    var threshold = TimeSpan.FromSeconds(3);
                    var currentTime = DateTime.Now;

                    var filePaths = Directory.GetFiles(rootfolderPath, "*.trkd", SearchOption.AllDirectories)
                        .Where(file => (currentTime - File.GetCreationTime(file)) > threshold)
                        .ToArray();

                    return filePaths
                        .OrderBy(f => File.GetCreationTime(f))
                        .ToArray();
                }
                return Array.Empty<string>();
            }
            catch (Exception)
            {
            }
            return Array.Empty<string>();
        }
        /// <summary>
        /// Returns the raw encrypted text, or null when the file no longer exists or reading
        /// throws, for example while another process holds it open.
        /// </summary>
        private string? ReadJsonFromFile(string filePath)
        {
            try
            {
                return File.Exists(filePath) ? File.ReadAllText(filePath) : null;
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
