/*
 * Caches permission grants in a local table named AbpPermissions as name rows with a flag stored
 * as the integer 1 or 0. SavePermissions upserts one row per dictionary entry, matched on the
 * permission name. The readers turn the stored integers back into booleans, either for the whole
 * table or for a single name.
 */
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;

namespace Elbeto.Admin.Desktop.Avalonia.Repository;

public class PermissionRepository : IPermissionRepository, IDbOnlyService
{
    private readonly ISQLiteService _db;
    private readonly ILoggerService _logger;
    private readonly string PermissionTableName = "AbpPermissions";
    /// <summary>
    /// The same column list serves both the full read and the single-name lookup.
    /// </summary>
    private readonly List<string> ColumnList = new()
    {
        "Name",
        "IsGranted",
    };

    public PermissionRepository(ISQLiteService db, ILoggerService logger)
    {
        _db = db;
        _logger = logger;

        _logger.Logger.Info("Initializing PermissionRepository — ensuring permission table exists.");
        CreatePermissionTable();
    }

    private void CreatePermissionTable()
    {
        try
        {
            _logger.Logger.Info("Creating Permission table if not exists.");

            var schema = new Dictionary<string, string>
            {
                ["Name"] = "TEXT",
                ["IsGranted"] = "INTEGER"
            };

            _db.CreateTable(PermissionTableName, schema);
            _logger.Logger.Info("Permission table ensured.");
        }
        catch (Exception ex)
        {
            _logger.Logger.Error("Failed to create permission table: " + ex.Message);
        }
    }

    public void SavePermissions(Dictionary<string, bool> permissions)
    {
        // Null or empty input writes nothing; saving never removes rows for permissions that are
        // absent from the dictionary.
        if (permissions == null || permissions.Count == 0)
        {
            _logger.Logger.Warn("SavePermissions aborted — empty permission list.");
            return;
        }

        foreach (var permission in permissions)
        {
            // Each entry is its own upsert and nothing here catches, so an error part-way leaves
            // the earlier entries written.
            SavePermission(permission.Key, permission.Value);
        }

        _logger.Logger.Info("Permissions saved successfully.");
    }

    private void SavePermission(string name, bool isGranted)
    {
        // The bool is stored as 1 or 0 to fit the INTEGER column, and the readers treat exactly 1
        // as granted.
        var record = new Dictionary<string, object>
        {
            ["Name"] = name,
            ["IsGranted"] = isGranted ? 1 : 0,
        };
        _db.InsertOrUpdate(PermissionTableName, record, new List<string> { "Name" });
    }

    public Dictionary<string, bool> GetAllPermissions()
    {
        var records = _db.GetAll(PermissionTableName, ColumnList);
        var result = new Dictionary<string, bool>();

        if (records == null || records.Count == 0)
            return result;

        foreach (var row in records)
        {
            var name = row["Name"]?.ToString();
            // Any value other than 1 reads as not granted, including 0, a stray 2 or a null, which
            // Convert.ToInt32 turns into 0.
            var isGranted = Convert.ToInt32(row["IsGranted"]) == 1;

            // Rows with a blank name are skipped, and a name that appears twice keeps the last row
            // read.
            if (!string.IsNullOrWhiteSpace(name))
            {
                result[name] = isGranted;
            }
        }

        return result;
    }

    public bool IsGranted(string permissionName)
    {
        var records = _db.GetByPredicate(PermissionTableName, ColumnList, "Name = @Name", new Dictionary<string, object>
        {
            { "Name", permissionName }
        });

        // A name with no row counts as not granted; if several rows match, the first one decides.
        return records != null && records.Count > 0 && Convert.ToInt32(records[0]["IsGranted"]) == 1;
    }

    public void ClearPermissions()
    {
        _logger.Logger.Info("Clearing Permission table.");
        _db.Truncate(PermissionTableName);
        _logger.Logger.Info("Permission table cleared.");
    }
}
