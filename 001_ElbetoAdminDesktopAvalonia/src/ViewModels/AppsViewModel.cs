/*
 * Serves the list of apps as name/value pairs, using rows already held by the app repository and
 * asking the app service only when the repository returns none. Server results are written back
 * one at a time through AddOrUpdateApp, with AppId as a long and AppName, so later calls are
 * answered locally. SyncAppsFromServerAsync does the same write-back without checking the
 * repository first, which is the only way stored rows get updated. A null result from GetAppsAsync
 * means unauthorized access, which is distinct from an empty list.
 */
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Apps;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;

namespace Elbeto.Admin.Desktop.Avalonia.ViewModels
{
    public class AppsViewModel
    {
        private readonly IAppService _appService;
        private readonly IAppRepository _appRepository;
        private readonly ILoggerService _logger;

        public AppsViewModel(IAppService appService, IAppRepository appRepository, ILoggerService logger)
        {
            _appService = appService ?? throw new ArgumentNullException(nameof(appService));
            _appRepository = appRepository ?? throw new ArgumentNullException(nameof(appRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            _logger.Logger.Info("AppsViewModel initialized");
        }

        /// <summary>
        /// Returns null only when the server reports unauthorized access; an empty list means the
        /// server had no apps. Once any row is stored locally, this method never asks the server
        /// again.
        /// </summary>
        public async Task<List<NameValueDto>?> GetAppsAsync()
        {
            _logger.Logger.Info("Fetching apps from local DB...");
            var localApps = _appRepository.GetAllApps();

            if (localApps != null && localApps.Count > 0)
            {
                _logger.Logger.Info($"Found {localApps.Count} apps in local DB.");
                var dtoList = new List<NameValueDto>();
                foreach (var row in localApps)
                {
                    // A null cell becomes a null Name or Value instead of throwing.
                    dtoList.Add(new NameValueDto
                    {
                        Name = row["AppName"]?.ToString(),
                        Value = row["AppId"]?.ToString()
                    });
                }
                return dtoList;
            }

            _logger.Logger.Info("Local DB empty — fetching apps from server...");
            var (apps, isUnauthorized) = await _appService.GetAppsFromServer();

            if (isUnauthorized)
            {
                _logger.Logger.Warn("Unauthorized access when fetching apps from server.");
                return null;
            }

            if (apps == null || apps.Count == 0)
            {
                _logger.Logger.Warn("No apps returned from server.");
                return new List<NameValueDto>();
            }

            foreach (var app in apps)
            {
                // Convert.ToInt64 turns a Value such as "42" into 42L. A non-numeric Value throws,
                // and the apps before it stay saved.
                _appRepository.AddOrUpdateApp(new Dictionary<string, object>
                {
                    ["AppId"] = Convert.ToInt64(app.Value),
                    ["AppName"] = app.Name
                });
            }

            _logger.Logger.Info($"Saved {apps.Count} apps to local DB.");
            // The server list is returned as received, not reread from the repository.
            return apps;
        }

        public async Task SyncAppsFromServerAsync()
        {
            _logger.Logger.Info("Syncing apps from server...");
            var (apps, unauthorized) = await _appService.GetAppsFromServer();

            // Both early returns skip logging and leave stored rows untouched. Rows missing from
            // the server are never removed here.
            if (unauthorized)
            {
                return;
            }

            if (apps == null || apps.Count == 0)
            {
                return;
            }

            foreach (var app in apps)
            {
                _appRepository.AddOrUpdateApp(new Dictionary<string, object>
                {
                    ["AppId"] = Convert.ToInt64(app.Value),
                    ["AppName"] = app.Name
                });
            }

            _logger.Logger.Info($"Synced and saved {apps.Count} apps to local DB.");
        }

    }
}
