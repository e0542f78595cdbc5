/*
 * Keeps a local copy of projects in a SQLite table of id, name, description, start and end dates,
 * total time and status, created when the repository is constructed. Writes are upserts matched on
 * ProjectId, and reads return rows as dictionaries keyed by column name. Unlike the apps and
 * settings stores, none of these methods catch exceptions. Database errors therefore reach the
 * caller, including a failure to create the table in the constructor.
 */
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;

namespace Elbeto.Admin.Desktop.Avalonia.Repository;

public class ProjectRepository : IProjectRepository, IDbOnlyService
{
    private readonly ISQLiteService _db;
    private readonly ILoggerService _logger;
    /// <summary>
    /// Unlike the other tables, this name is a fixed constant rather than read from
    /// DesktopTrackerVariable.
    /// </summary>
    private const string Table = "Projects";

    public ProjectRepository(ISQLiteService db, ILoggerService logger)
    {
        _db = db ?? throw new ArgumentNullException(nameof(db));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _logger.Logger.Info("Initializing ProjectRepository and creating Projects table.");
        CreateProjectTable();
    }

    private void CreateProjectTable()
    {
        _logger.Logger.Info("Creating table Projects if not exists.");
        // Dates are TEXT and TotalTime is REAL; no conversion happens in this class, and values
        // pass to and from the database as given.
        var schema = new Dictionary<string, string>
        {
            { "ProjectId", "INTEGER" },
            { "Name", "TEXT" },
            { "Description", "TEXT" },
            { "StartDate", "TEXT" },
            { "EndDate", "TEXT" },
            { "TotalTime", "REAL" },
            { "Status", "TEXT" }
        };

        _db.CreateTable(Table, schema);
        _logger.Logger.Info("Projects table creation ensured.");
    }

    /// <summary>
    /// Called during logout by DesktopAuthenticationRepository, alongside the other clears.
    /// </summary>
    public void Truncate()
    {
        _logger.Logger.Info("Truncating Projects table.");
        _db.Truncate(Table);
        _logger.Logger.Info("Projects table truncated.");
    }

    public void AddOrUpdateProject(Dictionary<string, object> values)
    {
        _logger.Logger.Info("AddOrUpdateProject called for Projects table.");
        // ProjectId is the only match column, so the values dictionary needs a ProjectId entry to
        // decide between insert and update.
        _db.InsertOrUpdate(Table, values, new List<string> { "ProjectId" });
        _logger.Logger.Info("AddOrUpdateProject completed for Projects table.");
    }

    public List<Dictionary<string, object>> GetAllProjects()
    {
        _logger.Logger.Info("Fetching all projects.");
        var fields = new List<string> { "ProjectId", "Name", "Description", "StartDate", "EndDate", "TotalTime", "Status" };
        return _db.GetAll(Table, fields);
    }

    public Dictionary<string, object> GetProjectById(int projectId)
    {
        _logger.Logger.Info($"Fetching project with ID {projectId}");
        var fields = new List<string> { "ProjectId", "Name", "Description", "StartDate", "EndDate", "TotalTime", "Status" };
        // Uses the same field list as GetAllProjects and returns whatever dictionary GetById
        // produces, which callers should check before reading fields.
        var result = _db.GetById(Table, fields, projectId);
        _logger.Logger.Info("GetProjectById completed.");
        return result;
    }
}
