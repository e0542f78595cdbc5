/*
 * Stores attention-check answers per user in a SQLite table, one row per question keyed by UserId
 * and the time it was shown, cut to whole seconds. Each row also carries an IsSubmited flag of 1
 * or 0. Callers save answers with AddOrUpdate, read back the unsubmitted ones, and prune rows from
 * earlier days by submitted state. Truncate empties the table during the logout cleanup.
 */
using System;
using System.Collections.Generic;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;
using Elbeto.Admin.Desktop.Avalonia.Common;

namespace Elbeto.Admin.Desktop.Avalonia.Repository
{
    public class UserAttentivenessRepository : IUserAttentivenessRepository, IDbOnlyService
    {
        private readonly ISQLiteService _db;
        private readonly ILoggerService _logger;
        private const string Table = "UserAttentiveness";

        public UserAttentivenessRepository(ISQLiteService db, ILoggerService logger)
        {
            _db = db ?? throw new ArgumentNullException(nameof(db));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            _logger.Logger.Info("Initializing UserAttentivenessRepository.");
            CreateTable();
        }

        private void CreateTable()
        {
            // Enums and the flag are INTEGER; QuestionShownAt is TEXT in yyyy-MM-dd HH:mm:ss form,
            // which SQLite's date() function can parse.
            var columns = new Dictionary<string, string>
            {
                { "UserId", "INTEGER" },
                { "QuestionShownAt", "TEXT" },
                { "AnswerType", "INTEGER" },
                { "TimeTaken", "INTEGER" },
                { "ActivityType", "INTEGER" },
                { "IsSubmited", "INTEGER" }
            };

            _db.CreateTable(Table, columns);
            _logger.Logger.Info("UserAttentiveness table ensured.");
        }

        public void AddOrUpdate(CreateUserAttentivenessLogDto dto, bool isSubmited)
        {
            // Enum values are cast to int, and the bool becomes 1 or 0 so the IsSubmited = 0
            // filter and the delete predicate can match it.
            var record = new Dictionary<string, object?>
            {
                { "UserId", dto.UserId },
                { "QuestionShownAt", dto.QuestionShownAt.ToString("yyyy-MM-dd HH:mm:ss") },
                { "AnswerType", (int)dto.AnswerType },
                { "TimeTaken", dto.TimeTaken },
                { "ActivityType", (int)dto.ActivityType },
                { "IsSubmited", isSubmited ? 1 : 0 }
            };

            // UserId plus QuestionShownAt form the key, and the shown time keeps whole seconds
            // only, so two questions shown within the same second share one key.
            _db.InsertOrUpdate(Table, record, new List<string> { "UserId", "QuestionShownAt" });
            _logger.Logger.Info($"UserAttentiveness log saved for UserId={dto.UserId}");
        }

        public List<Dictionary<string, object>> GetByUserId(long userId)
        {
            return _db.GetByPredicate(
                Table,
                new List<string> { "UserId", "QuestionShownAt", "AnswerType", "TimeTaken", "ActivityType","IsSubmited" },
                "UserId = @UserId",
                new Dictionary<string, object> { { "UserId", userId } }
            );
        }

        /// <summary>
        /// Only the user id is bound; the 0 is written into the predicate itself, so this returns
        /// the rows saved with isSubmited false.
        /// </summary>
        public List<Dictionary<string, object>> GetUnsubmittedLogs(long userId)
        {
            return _db.GetByPredicate(
                Table,
                new List<string> { "UserId", "QuestionShownAt", "AnswerType", "TimeTaken", "ActivityType","IsSubmited" },
                "UserId = @UserId AND IsSubmited = 0",
                new Dictionary<string, object> { { "UserId", userId } }
            );
        }

        public void DeleteExceptToday(long userId, bool isSubmitted)
        {
            // SQLite's date('now') is the current UTC date, so "today" here follows UTC rather
            // than the local clock.
            string predicate = "UserId = @UserId AND IsSubmited = @IsSubmited AND date(QuestionShownAt) <> date('now')";

            var records = _db.GetByPredicate(
                Table,
                new List<string> { "QuestionShownAt" },
                predicate,
                new Dictionary<string, object?>
                {
                    { "UserId", userId },
                    { "IsSubmited", isSubmitted ? 1 : 0 }
                }
            );

            // Each matching row is deleted by its exact user, flag and shown-time values, one
            // Delete call per row.
            foreach (var record in records)
            {
                _db.Delete(Table, new Dictionary<string, object>
                {
                    { "UserId", userId },
                    { "IsSubmited", isSubmitted ? 1 : 0 },
                    { "QuestionShownAt", record["QuestionShownAt"] }
                });
            }

            _logger.Logger.Info($"Old UserAttentiveness logs deleted for UserId={userId}");
        }

        public void Delete(long userId)
        {
            // Removes every row for this user, whatever its date or submitted state.
            _db.Delete(Table, new Dictionary<string, object>
            {
                { "UserId", userId}
            });
            _logger.Logger.Info($"UserAttentiveness log deleted for UserId={userId}");
        }

        public void Truncate()
        {
            _db.Truncate(Table);
            _logger.Logger.Warn("UserAttentiveness table truncated.");
        }
    }
}
