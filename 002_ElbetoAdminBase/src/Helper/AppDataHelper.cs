/*
 * Keeps the application's settings object in an encrypted JSON file, plus an in-memory copy that
 * stands in when the file is missing or unreadable. Loading decrypts and deserializes the file,
 * refreshes the cached copy and hands back a separate clone. Saving skips data whose hash code
 * matches the cache, refreshes the cache, and writes to disk at most once per two seconds unless
 * an immediate write is requested; a save inside that window writes the latest data at its end.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Services;

namespace Elbeto.Admin.Base.Helper;

public static class AppDataHelper
{
    private static readonly object _lock = new();
    /// <summary>
    /// This object is only ever handed out as clones, so callers cannot change it through an object
    /// they were given.
    /// </summary>
    private static AppData _cachedData = new();
    private static DateTime _lastSave = DateTime.MinValue;
    private static readonly TimeSpan _minSaveInterval = TimeSpan.FromSeconds(2);

    public static async Task<AppData> LoadAsync()
    {
        if (!File.Exists(CommonConsts.AppDataFile))
        {
            return DeepClone(_cachedData ??= new AppData());
        }
        try
        {
            await using FileStream fileStream = File.OpenRead(CommonConsts.AppDataFile);
            using StreamReader reader = new(fileStream);
            string encrypted = await reader.ReadToEndAsync();
            string json = EncryptionDecryptionHelper.Decrypt(encrypted);

            // A file holding the JSON literal null deserializes to null, so this falls back to a
            // default AppData.
            AppData result = JsonSerializer.Deserialize<AppData>(json) ?? new AppData();

            _cachedData = DeepClone(result);
            return DeepClone(result);
        }
        catch (Exception ex) when (
            ex is UnauthorizedAccessException ||
            ex is IOException ||
            ex is JsonException)
        {
            LoggerService.LogToDesktopAuditFile($"AppData load failed: {ex.Message}");
            ExceptionLoggerService.LogToDesktopAuditFile($"AppData load failed: {ex.Message}");
            // Only access, I/O and JSON errors are caught here; an exception of any other type
            // propagates to the caller.
            return DeepClone(_cachedData);
        }
    }

    public static async Task SaveAsync(AppData data, bool immediate = false)
    {
        bool shouldSerialize = await ShouldSerializeAsync(data);
        if (!shouldSerialize)
        {
            return;
        }
        // The cache is updated even when the write below is skipped by the throttle.
        _cachedData = DeepClone(data);
        DateTime now = DateTime.UtcNow;

        // For example, after a write at t=0 s, a normal save at t=1.5 s waits until t=2 s and then
        // writes the latest cached data, one at t=2 s or later writes at once, and immediate=true
        // always writes.
        if (!immediate && (now - _lastSave) < _minSaveInterval)
        {
            await Task.Delay(_minSaveInterval - (now - _lastSave));
            data = _cachedData;
        }
        await Task.Run(async () =>
        {
            try
            {
                Directory.CreateDirectory(CommonConsts.BaseDirectory);
                // FileMode.Create truncates an existing file, and FileShare.Read lets other
                // readers open it while it is being written.
                await using FileStream fileStream = new(CommonConsts.AppDataFile, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, FileOptions.Asynchronous);
                await using StreamWriter writer = new(fileStream);
                string json = JsonSerializer.Serialize(data);
                string encrypted = EncryptionDecryptionHelper.Encrypt(json);

                await writer.WriteAsync(encrypted);
                await writer.FlushAsync();

                // Set only after a successful write, so a failed attempt does not start the
                // two-second window.
                _lastSave = now;
                LoggerService.LogToDesktopAuditFile("AppData saved.");
            }
            catch (Exception ex)
            {
                LoggerService.LogToDesktopAuditFile($"AppData save failed: {ex.Message}");
                ExceptionLoggerService.LogToDesktopAuditFile($"AppData save failed: {ex.Message}");
            }
        });
    }

    private static async Task<bool> ShouldSerializeAsync(AppData data)
    {
        return data.GetHashCode() != _cachedData.GetHashCode();
    }

    /// <summary>
    /// Round-trips the object through JSON with default options, so only what System.Text.Json
    /// serializes is copied.
    /// </summary>
    private static T DeepClone<T>(T obj)
    {
        return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(obj))!;
    }
}
