/*
 * Keeps the tracked applications in a local SQLite table with an integer AppId and a text AppName,
 * and creates that table when the repository is constructed. Writes are upserts matched on AppId,
 * and each write rereads the whole table to log how many rows it holds. Every public method
 * catches and logs its own exceptions. Callers therefore see a failure only as an empty list, a
 * null id or a write that did not happen.
 */
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;

namespace Elbeto.Admin.Desktop.Avalonia.Repository;

public class AppsRepository : IAppRepository, IDbOnlyService
{
    private readonly ISQLiteService _db;
    private readonly ILoggerService _logger;
    /// <summary>
    /// The table name is read once from the shared constant, and every method below targets only
    /// this table.
    /// </summary>
    private string Table = DesktopTrackerVariable.DesktopAppsTable;
    public AppsRepository(ISQLiteService db, ILoggerService logger)
    {
        _db = db ?? throw new ArgumentNullException(nameof(db));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _logger.Logger.Info("Initializing AppsRepository and ensuring Apps table exists.");
        // The table is created here so any instance can be used at once; a failure is only logged,
        // and later calls then hit their own catch blocks.
        CreateAppsTable();
    }

    private void CreateAppsTable()
    {
        try
        {
            var schema = new Dictionary<string, string>
            {
                { "AppId", "INTEGER" },
                { "AppName", "TEXT" }
            };

            _db.CreateTable(Table, schema);
            _logger.Logger.Info("Apps table creation ensured.");
        }
        catch (Exception ex)
        {
            _logger.Logger.Error(ex, "Failed to create Apps table.");
        }
    }
    

    public void AddOrUpdateApp(Dictionary<string, object> values)
    {
        try
        {
            // Rows are matched on AppId alone, so the name is not part of the key and can change
            // for an existing id.
            _db.InsertOrUpdate(Table, values, new List<string> { "AppId" });
            var appList = GetAllApps();
            if (appList.Count > 0)
            {
                var currentApps = string.Join(", ", appList.ConvertAll(a => a["AppName"]?.ToString() ?? "Unknown"));
                _logger.Logger.Info($"Count of current apps in DB: {appList.Count}");
            }
            else
            {
                _logger.Logger.Warn("No apps found in DB after insert.");
            }
        }
        catch (Exception ex)
        {
            _logger.Logger.Error(ex, $"Failed to add/update app '{values["AppName"]}'");
        }
    }

    public List<Dictionary<string, object>> GetAllApps()
    {
        var fields = new List<string> { "AppId", "AppName" };

        try
        {
            var apps = _db.GetAll(Table, fields);
            _logger.Logger.Info($"Retrieved {apps.Count} apps.");
            return apps;
        }
        catch (Exception ex)
        {
            _logger.Logger.Error(ex, "Failed to retrieve all apps.");
            // An empty list on error looks the same as an empty table, which is why AddOrUpdateApp
            // can log that no apps were found after a read failure.
            return new();
        }
    }

    public void ClearApps()
    {
        try
        {
            // Also reached during logout through DesktopAuthenticationRepository, which clears the
            // apps along with the other local data.
            _db.Truncate(Table);
            _logger.Logger.Warn("All records cleared from Apps table.");
        }
        catch (Exception ex)
        {
            _logger.Logger.Error(ex, "Failed to clear Apps table.");
        }
    }

    public long? GetAppIdByName(string appName)
    {
        var fields = new List<string> { "AppId" };

        try
        {
            // The name is passed as the @AppName parameter rather than spliced into the SQL text;
            // if several rows share a name, only the first row returned is used.
            var apps = _db.GetByPredicate(Table, fields, "AppName = @AppName", new Dictionary<string, object>
            {
                { "AppName", appName }
            });

            if (apps.Count > 0 && apps[0].TryGetValue("AppId", out var id))
                return Convert.ToInt64(id);
        }
        catch (Exception ex)
        {
            _logger.Logger.Error(ex, $"Failed to get AppId for '{appName}'");
        }

        // Null covers both an unknown name and a query that threw.
        return null;
    }
}
