/*
 * Stores the signed-in user's id and token in a local table and carries out logout, which wipes
 * the client's local stores. It holds the other repositories only to call their clear methods.
 * LogoutAndClearData resets the shared session timer first. It then clears the profile, apps,
 * settings, tracker data and projects, and removes the authentication rows last. Reads fall back
 * to an empty dictionary or a user id of 0 when no row exists.
 */
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elbeto.Admin.Desktop.Avalonia.Repository
{
    public class DesktopAuthenticationRepository : IDesktopAuthenticationRepository, IDbOnlyService
    {
        private readonly ISQLiteService _db;
        private readonly ILoggerService _logger;
        private string DesktopAuthenticationTableName = DesktopTrackerVariable.DesktopAuthenticationTable;
        private readonly IUserProfileRepository _userProfileRepository;
        private readonly IAppRepository _appRepository;
        private readonly IProjectRepository _projectRepository;
        private readonly ISettingRepository _settingRepository;
        private readonly ITrackerRepository _trackerRepository;

        public DesktopAuthenticationRepository(
            ISQLiteService db,
            ILoggerService logger,
            IUserProfileRepository userProfileRepository,
            IAppRepository appRepository,
            IProjectRepository projectRepository,
            ISettingRepository settingRepository,
            ITrackerRepository trackerRepository)
        {
            _db = db;
            _logger = logger;
            _userProfileRepository = userProfileRepository;
            _logger.Logger.Info("DesktopAuthenticationRepository initialized");

            // The table is created before the remaining repository fields are assigned; this works
            // because CreateDesktopAuthenticationTable uses only _db and _logger, so it must not
            // start using the other fields.
            CreateDesktopAuthenticationTable();
            _appRepository = appRepository;
            _projectRepository = projectRepository;
            _settingRepository = settingRepository;
            _trackerRepository = trackerRepository;
        }

        private void CreateDesktopAuthenticationTable()
        {
            try
            {
                _logger.Logger.Info("Checking/creating DesktopAuthentication table");
                _db.CreateTable(DesktopAuthenticationTableName, new Dictionary<string, string>
                {
                    ["Token"] = "TEXT",
                    ["UserId"] = "TEXT"
                });
                _logger.Logger.Info("DesktopAuthentication table ensured");
            }
            catch (Exception ex)
            {
                _logger.Logger.Error("Failed to create DesktopAuthentication table: " + ex.Message);
                Console.WriteLine("Failed to create Users table: " + ex.Message);
            }
        }

        /// <summary>
        /// Authentication is cleared last, after the data tied to that login; nothing in this
        /// method catches, so if an earlier clear throws, the later ones, including the
        /// authentication rows, are skipped.
        /// </summary>
        private void ClearLocalTrackerData()
        {
            _logger.Logger.Warn("Clearing all tables except authentication");
            _userProfileRepository.ClearUserProfile();
            _appRepository.ClearApps();
            _settingRepository.ClearSettings();
            _trackerRepository.ClearTable();
            _projectRepository.Truncate();
            ClearAuthentication();
        }

        public void SaveAuthentication(string userId, string token)
        {
            _logger.Logger.Info($"Saving authentication for UserId={userId}");
            var record = new Dictionary<string, object>
            {
                { "UserId", userId },
                { "Token", token }
            };
            // Rows are matched on UserId, so a new token of the same user replaces the old one.
            _db.InsertOrUpdate(DesktopAuthenticationTableName, record, new List<string> { "UserId" });
            _logger.Logger.Info("Authentication saved/updated successfully");
        }

        public void ClearAuthentication()
        {
            _logger.Logger.Info("Clearing authentication data from DB");
            _db.Truncate(DesktopAuthenticationTableName);
        }

        public Dictionary<string, object> GetAuthentication()
        {
            _logger.Logger.Info("Fetching authentication record");
            var columns = new List<string> { "UserId", "Token" };

            // GetLatest reads one row; when it is empty a new empty dictionary is returned, so
            // callers test Count or keys rather than null.
            var auth = _db.GetLatest(DesktopAuthenticationTableName, columns);
            if (auth.Count == 0)
            {
                _logger.Logger.Warn("No authentication data found");
                return new Dictionary<string, object>();
            }

            return auth;
        }

        public long GetUserId()
        {
            _logger.Logger.Info("Fetching UserId from authentication table");

            // Reads every row and takes the first, whereas GetAuthentication takes the latest row,
            // so the two can disagree when more than one row exists.
            var rows = _db.GetAll(DesktopAuthenticationTableName, new List<string> { "UserId" });
            if (rows == null || rows.Count == 0)
            {
                _logger.Logger.Warn("No UserId found");
                // 0 stands for no signed-in user.
                return 0;
            }

            _logger.Logger.Info("UserId record found");
            // UserId is stored as TEXT, so Convert.ToInt64 parses the string; for example "42"
            // gives 42, and non-numeric text throws FormatException here.
            return Convert.ToInt64(rows.FirstOrDefault()!["UserId"]);
        }

        public void LogoutAndClearData()
        {
            _logger.Logger.Warn("Logout initiated — clearing authentication");
            // The session timer is reset before any table is cleared, so it has already been reset
            // even if one of the clears below throws.
            SharedTimer.ResetSession();
            ClearLocalTrackerData();
        }
    }
}
