/*
 * Reports changes in installed applications to the server once at start and then every hour.
 * TrySendAsync reads the apps on the machine and compares their names with a JSON cache file tied
 * to a user id. It sends new apps with full data and removed ones by name, flagged as uninstalled.
 * The cache is rewritten only after a successful send, so a failed send produces the same diff
 * next cycle. Every error inside a cycle is logged to the desktop audit file and swallowed, so one
 * bad cycle does not stop the loop.
 */
using Microsoft.Extensions.Hosting;
using System.IO;
using System.Text.Json;
using Elbeto.Admin.Base;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Base.Services;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.InstalledApps;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Desktop.Avalonia.BackgroundServices
{
    public class SendInstalledAppsBGService : BackgroundService
    {
        private readonly IInstalledAppsService _installedAppsService;
        private readonly IUserProfileRepository _userProfileRepository;
        private readonly MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// A single file holds the list for one user. A different stored user id makes the load
        /// treat the cache as empty.
        /// </summary>
        private static string CacheFilePath => CommonConsts.InstalledAppsCacheFile;

        public SendInstalledAppsBGService(IInstalledAppsService installedAppsService, IUserProfileRepository userProfileRepository, MainWindowViewModel mainWindowViewModel)
        {
            _installedAppsService = installedAppsService;
            _userProfileRepository = userProfileRepository;
            _mainWindowViewModel = mainWindowViewModel;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Runs before the timer is created, so changes are reported at startup instead of an
            // hour later.
            await TrySendAsync();

            using var timer = new PeriodicTimer(TimeSpan.FromHours(1));

            try
            {
                while (await timer.WaitForNextTickAsync(stoppingToken))
                {
                    await TrySendAsync();
                }
            }
            catch (OperationCanceledException)
            {
                // Service is shutting down, nothing to do
            }
        }

        internal async Task TrySendAsync()
        {
            try
            {
                if (!await InternetCheckerHelper.CheckFullInternetConnectionAsync())
                {
                    return;
                }

                var userId = _userProfileRepository.GetUserId();
                if (userId == 0)
                {
                    return;
                }

                // Get current apps on machine (off UI thread)
                var currentApps = await Task.Run(() => _installedAppsService.GetLocalInstalledApps());

                // Returns before the diff, because an empty list would otherwise report every
                // cached name as uninstalled.
                if (currentApps == null || !currentApps.Any())
                {
                    LoggerService.LogToDesktopAuditFile("Installed apps sync — no apps found on machine, skipping");
                    return;
                }

                LoggerService.LogToDesktopAuditFile($"Installed apps sync — {currentApps.Count} app(s) on machine");

                // Diff against local cache
                var cachedAppNames = LoadCachedAppNames(userId);

                LoggerService.LogToDesktopAuditFile($"Installed apps sync — {cachedAppNames.Count} app(s) in cache");

                // The set ignores case, so "Notepad" and "notepad" count as the same app. Blank
                // names are left out on both sides of the comparison.
                var currentAppNames = currentApps
                    .Where(a => !string.IsNullOrWhiteSpace(a.Name))
                    .Select(a => a.Name)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);

                // Keeps the full objects for the payload. Names are not de-duplicated here, so a
                // name listed twice on the machine produces two new entries. For example, with
                // cache {A, B} and machine {B, C}, this gives [C] and the next query gives [A].
                var newApps = currentApps
                    .Where(a => !string.IsNullOrWhiteSpace(a.Name) && !cachedAppNames.Contains(a.Name))
                    .ToList();

                // Names that were cached but are no longer found on the machine.
                var uninstalledAppNames = cachedAppNames
                    .Where(name => !currentAppNames.Contains(name))
                    .ToList();

                foreach (var app in newApps)
                    LoggerService.LogToDesktopAuditFile($"Installed apps sync — new: '{app.Name}'");

                foreach (var removed in uninstalledAppNames)
                    LoggerService.LogToDesktopAuditFile($"Installed apps sync — uninstalled: '{removed}'");

                // When there is no difference, no call is made and the cache file is not
                // rewritten.
                if (!newApps.Any() && !uninstalledAppNames.Any())
                {
                    LoggerService.LogToDesktopAuditFile("Installed apps sync — no changes, skipping API call");
                    return;
                }

                LoggerService.LogToDesktopAuditFile($"Installed apps sync — {newApps.Count} new, {uninstalledAppNames.Count} uninstalled, calling server...");

                // Build payload: new apps (full data) + uninstalled apps (name only, IsUninstalled = true)
                var payload = newApps
                    .Concat(uninstalledAppNames.Select(name => new InstalledAppDto { Name = name, IsUninstalled = true }))
                    .ToList();

                var (isSuccess, isUnauthorize) = await _installedAppsService.SendInstalledAppsToServerAsync(userId, payload);

                // Checked before success. The cache is left unchanged, so the same diff is
                // computed on a later cycle.
                if (isUnauthorize)
                {
                    LoggerService.LogToDesktopAuditFile("Installed apps sync — auth failed, logging out");
                    _mainWindowViewModel.Logout();
                    return;
                }

                if (isSuccess)
                {
                    // The cache is saved from the full current list, not from the payload, so the
                    // next diff starts from what is on the machine now.
                    SaveCachedAppNames(userId, currentApps);
                    LoggerService.LogToDesktopAuditFile($"Installed apps sync completed — cache updated with {currentApps.Count} apps");
                }
                else
                {
                    // The cache is unchanged, so the next cycle recomputes and resends this same
                    // diff.
                    LoggerService.LogToDesktopAuditFile("Installed apps sync — server call failed, will retry next cycle");
                }
            }
            catch (Exception ex)
            {
                LoggerService.LogToDesktopAuditFile("Installed apps sync — unexpected error", ex);
            }
        }

        /// <summary>
        /// Always returns a set that ignores case. A missing file, a null result, a cache for
        /// another user or any read or parse exception gives an empty set, which makes every
        /// current app count as new.
        /// </summary>
        private HashSet<string> LoadCachedAppNames(long userId)
        {
            try
            {
                if (!File.Exists(CacheFilePath))
                {
                    LoggerService.LogToDesktopAuditFile("Installed apps sync — no cache file, treating as first run");
                    return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                }

                var json = File.ReadAllText(CacheFilePath);
                // JSON that reads "null" gives a null store, while malformed JSON throws and is
                // caught below.
                var store = JsonSerializer.Deserialize<CacheStore>(json);

                if (store == null)
                {
                    LoggerService.LogToDesktopAuditFile("Installed apps sync — corrupt cache, treating as first run");
                    return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                }

                if (store.UserId != userId)
                {
                    LoggerService.LogToDesktopAuditFile("Installed apps sync — cache belongs to different user, treating as first run");
                    return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                }

                // A null name list in the file becomes an empty set.
                return new HashSet<string>(store.AppNames ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                LoggerService.LogToDesktopAuditFile("Installed apps sync — cache read error: " + ex.Message);
                return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Overwrites the cache with the given user id, the current UTC time and the non-blank app
        /// names. A failed write is only logged, so the next cycle compares against the old cache
        /// and sends the same changes again.
        /// </summary>
        private void SaveCachedAppNames(long userId, IEnumerable<InstalledAppDto> apps)
        {
            try
            {
                // Creates the cache folder if it is missing and does nothing if it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(CacheFilePath)!);

                var store = new CacheStore
                {
                    UserId = userId,
                    LastSyncedUtc = DateTime.UtcNow,
                    AppNames = apps.Where(a => !string.IsNullOrWhiteSpace(a.Name)).Select(a => a.Name).ToList()
                };

                var json = JsonSerializer.Serialize(store, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(CacheFilePath, json);
            }
            catch (Exception ex)
            {
                LoggerService.LogToDesktopAuditFile("Installed apps sync — cache write error: " + ex.Message);
            }
        }

        /// <summary>
        /// The shape of the JSON cache; with the default serializer options its property names are
        /// the JSON keys.
        /// </summary>
        private sealed class CacheStore
        {
            public long UserId { get; set; }
            public DateTime LastSyncedUtc { get; set; }
            public List<string> AppNames { get; set; } = new();
        }

    }
}
