/*
 * Keeps the signed-in user's profile, including the desktop auth token, in a SQLite table and
 * returns rows as column-name dictionaries. Besides saving and reading the profile, it runs the
 * logout cleanup. It holds the other local repositories only so LogoutAndClearData can reset the
 * shared session timer and then empty each of their tables. GetUserId reads the same profile table
 * and returns 0 when it is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;

namespace Elbeto.Admin.Desktop.Avalonia.Repository
{
    public class UserProfileRepository : IUserProfileRepository, IDbOnlyService
    {
        private readonly ISQLiteService _db;
        private readonly ILoggerService _logger;
        private readonly IAppRepository _appRepository;
        private readonly IProjectRepository _projectRepository;
        private readonly ISettingRepository _settingRepository;
        private readonly ITrackerRepository _trackerRepository;
        private readonly IPermissionRepository _permissionRepository;
        private readonly IUserAttentivenessRepository _userAttentivenessRepository;

        private string DesktopUserProfileTableName = DesktopTrackerVariable.DesktopUserProfileTable;
        /// <summary>
        /// The columns read by GetUserProfile, so a new column has to be added here and in
        /// CreateDesktopUserProfileTable.
        /// </summary>
        private List<string> ColumnList =new List<string> { "UserId", "Name", "Surname", "EmailAddress", "PhoneNumber", "Timezone", "TenancyName", "ShiftStartTime", "ShiftEndTime", "AppLogo", "DesktopAuthToken" };

        public UserProfileRepository(
            ISQLiteService db,
            ILoggerService logger,
            IAppRepository appRepository,
            IProjectRepository projectRepository,
            ISettingRepository settingRepository,
            ITrackerRepository trackerRepository,
            IPermissionRepository permissionRepository,
            IUserAttentivenessRepository userAttentivenessRepository
        )
        {
            _db = db;
            _logger = logger;
            _logger.Logger.Info("UserProfileRepository initialized");

            _appRepository = appRepository;
            _projectRepository = projectRepository;
            _settingRepository = settingRepository;
            _trackerRepository = trackerRepository;

            // Table creation needs only _db and _logger, which are already set at this point.
            CreateDesktopUserProfileTable();

            _permissionRepository = permissionRepository;
            _userAttentivenessRepository = userAttentivenessRepository;
        }

        private void CreateDesktopUserProfileTable()
        {
            try
            {
                _logger.Logger.Info("Creating UserProfile table if missing.");

                // Every column, UserId included, is TEXT; GetUserId converts the stored value back
                // with Convert.ToInt64.
                _db.CreateTable(
                    DesktopUserProfileTableName,
                    new Dictionary<string, string>
                    {
                        ["UserId"] = "TEXT",
                        ["Name"] = "TEXT",
                        ["Surname"] = "TEXT",
                        ["EmailAddress"] = "TEXT",
                        ["PhoneNumber"] = "TEXT",
                        ["Timezone"] = "TEXT",
                        ["TenancyName"] = "TEXT",
                        ["ShiftStartTime"] = "TEXT",
                        ["ShiftEndTime"] = "TEXT",
                        ["AppLogo"] = "TEXT",
                        ["DesktopAuthToken"] = "TEXT",
                    }
                );

                _logger.Logger.Info("UserProfile DB table ready.");
            }
            catch (Exception ex)
            {
                // The failure is logged and written to the console but not rethrown, so the
                // constructor still completes.
                _logger.Logger.Error("Failed to create UserProfile table: " + ex.Message);
                Console.WriteLine("Failed to create Users table: " + ex.Message);
            }
        }

        public void SaveUserProfile(UserProfileDetailsDto trackerUserProfileModel)
        {
            // A null profile is logged and ignored, and nothing is written.
            if (trackerUserProfileModel == null)
            {
                _logger.Logger.Warn("Attempted to save null UserProfile.");
                return;
            }

            _logger.Logger.Info($"Saving UserProfile for UserId={trackerUserProfileModel?.UserId}");

            // Keys match ColumnList and the table columns one to one; the nullable object type
            // lets empty profile fields through as nulls.
            var item = new Dictionary<string, object?>
            {
                { "UserId", trackerUserProfileModel.UserId },
                { "Name", trackerUserProfileModel.Name },
                { "Surname", trackerUserProfileModel.Surname },
                { "EmailAddress", trackerUserProfileModel.EmailAddress },
                { "PhoneNumber", trackerUserProfileModel.PhoneNumber },
                { "Timezone", trackerUserProfileModel.Timezone },
                { "TenancyName", trackerUserProfileModel.TenancyName },
                { "ShiftStartTime", trackerUserProfileModel.ShiftStartTime },
                { "ShiftEndTime", trackerUserProfileModel.ShiftEndTime },
                { "AppLogo", trackerUserProfileModel.AppLogo },
                { "DesktopAuthToken", trackerUserProfileModel.DesktopAuthToken }
            };
            // Matching on UserId alone makes a new save of the same user update that user's row.
            _db.InsertOrUpdate(DesktopUserProfileTableName, item, new List<string> { "UserId" });

            _logger.Logger.Info("UserProfile saved successfully.");
        }

        /// <summary>
        /// Removes every stored profile row, the auth token with it.
        /// </summary>
        public void ClearUserProfile()
        {
            _logger.Logger.Warn("Clearing saved UserProfile.");
            _db.Truncate(DesktopUserProfileTableName);
        }

        /// <summary>
        /// The profile table is emptied first and holds DesktopAuthToken, so the stored token is
        /// removed too. An exception from any later call skips the calls after it, while
        /// TrackerRepository.ClearTable catches its own errors.
        /// </summary>
        private void ClearLocalTrackerData()
        {
            _logger.Logger.Warn("Clearing all tables except authentication");

            ClearUserProfile();
            _appRepository.ClearApps();
            _settingRepository.ClearSettings();
            _trackerRepository.ClearTable();
            _projectRepository.Truncate();
            _permissionRepository.ClearPermissions();
            _userAttentivenessRepository.Truncate();
        }

        public void LogoutAndClearData()
        {
            _logger.Logger.Warn("Logout initiated — clearing authentication");
            // The session timer is reset before any table is emptied.
            SharedTimer.ResetSession();
            ClearLocalTrackerData();
        }


        public Dictionary<string, object> GetUserProfile()
        {
            _logger.Logger.Info("Fetching latest UserProfile");

            // GetLatest gives one row as a dictionary; when it is empty, an empty dictionary is
            // returned rather than null, so callers check Count.
            var data = _db.GetLatest(DesktopUserProfileTableName, ColumnList);

            if (data.Count == 0)
            {
                _logger.Logger.Warn("No UserProfile found in DB.");
                return new Dictionary<string, object>();
            }

            _logger.Logger.Info("UserProfile record found.");
            return data;
        }

        public long GetUserId()
        {
            _logger.Logger.Info("Fetching UserId from authentication table");

            var columns = new List<string>() { "UserId" };
            var data = _db.GetAll(DesktopUserProfileTableName, columns);

            if (data == null || data.Count == 0)
            {
                _logger.Logger.Warn("No UserId found");
                return 0;
            }

            _logger.Logger.Info("UserId record found");
            // Takes the first row from GetAll. Convert.ToInt64 turns the TEXT value, e.g. "42",
            // into 42 and a null into 0, while a non-numeric string throws, since nothing here
            // catches it.
            return Convert.ToInt64(data.FirstOrDefault()?["UserId"]);
        }
    }
}
