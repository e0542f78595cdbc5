/*
 * ISQLiteService over Microsoft.Data.Sqlite. Table and column names come from the repositories'
 * own code; every value is bound as a parameter, and a parameter name may be given with or
 * without its '@'. Rows are read as column-to-value dictionaries with SQL NULL as null; the
 * latest row and an id lookup use SQLite's rowid.
 */
using Microsoft.Data.Sqlite;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;

namespace Elbeto.Admin.Desktop.Avalonia.Repository;

public class SQLiteService : ISQLiteService
{
    private readonly string _connectionString;
    private readonly object _lock = new();

    public SQLiteService(string dbPath)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dbPath))!);
        _connectionString = new SqliteConnectionStringBuilder { DataSource = dbPath }.ToString();
    }

    public void CreateTable(string tableName, Dictionary<string, string> columns) =>
        Execute($"CREATE TABLE IF NOT EXISTS [{tableName}] ({string.Join(", ", columns.Select(c => $"[{c.Key}] {c.Value}"))})");

    public void Insert(string tableName, Dictionary<string, object> values) =>
        Execute($"INSERT INTO [{tableName}] ({ColumnList(values.Keys)}) VALUES ({string.Join(", ", values.Keys.Select(k => "@" + k))})", values);

    public void InsertOrUpdate(string tableName, Dictionary<string, object> values, List<string> keyColumns)
    {
        var where = string.Join(" AND ", keyColumns.Select(k => $"[{k}] = @{k}"));
        var updates = values.Keys.Where(k => !keyColumns.Contains(k)).Select(k => $"[{k}] = @{k}").ToList();
        lock (_lock)
        {
            using var connection = Open();
            using var transaction = connection.BeginTransaction();
            var exists = Convert.ToInt64(Command(connection, $"SELECT COUNT(*) FROM [{tableName}] WHERE {where}", values).ExecuteScalar()) > 0;
            if (!exists)
                Command(connection, $"INSERT INTO [{tableName}] ({ColumnList(values.Keys)}) VALUES ({string.Join(", ", values.Keys.Select(k => "@" + k))})", values).ExecuteNonQuery();
            else if (updates.Count > 0)
                Command(connection, $"UPDATE [{tableName}] SET {string.Join(", ", updates)} WHERE {where}", values).ExecuteNonQuery();
            transaction.Commit();
        }
    }

    public void Truncate(string tableName) => Execute($"DELETE FROM [{tableName}]");

    public Dictionary<string, object> GetLatest(string tableName, List<string> columns) =>
        Query($"SELECT {ColumnList(columns)} FROM [{tableName}] ORDER BY rowid DESC LIMIT 1").FirstOrDefault() ?? new Dictionary<string, object>();

    public void Delete(string tableName, Dictionary<string, object> whereConditions) =>
        Execute($"DELETE FROM [{tableName}] WHERE {string.Join(" AND ", whereConditions.Keys.Select(k => $"[{k}] = @{k}"))}", whereConditions);

    public List<Dictionary<string, object>> GetAll(string tableName, List<string> columns) =>
        Query($"SELECT {ColumnList(columns)} FROM [{tableName}]");

    public Dictionary<string, object> GetById(string tableName, List<string> columns, long id) =>
        Query($"SELECT {ColumnList(columns)} FROM [{tableName}] WHERE rowid = @id", new Dictionary<string, object> { ["id"] = id }).FirstOrDefault()
        ?? new Dictionary<string, object>();

    public List<Dictionary<string, object>> GetByPredicate(string tableName, List<string> columns, string whereClause, Dictionary<string, object> parameters = null) =>
        Query($"SELECT {ColumnList(columns)} FROM [{tableName}] WHERE {whereClause}", parameters);

    public void Drop(string tableName) => Execute($"DROP TABLE IF EXISTS [{tableName}]");

    private static string ColumnList(IEnumerable<string> columns) => string.Join(", ", columns.Select(c => $"[{c}]"));

    private SqliteConnection Open()
    {
        var connection = new SqliteConnection(_connectionString);
        connection.Open();
        return connection;
    }

    private static SqliteCommand Command(SqliteConnection connection, string sql, Dictionary<string, object>? parameters)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters ?? [])
            command.Parameters.AddWithValue(name.StartsWith('@') ? name : "@" + name, value ?? DBNull.Value);
        return command;
    }

    private void Execute(string sql, Dictionary<string, object>? parameters = null)
    {
        lock (_lock)
        {
            using var connection = Open();
            Command(connection, sql, parameters).ExecuteNonQuery();
        }
    }

    private List<Dictionary<string, object>> Query(string sql, Dictionary<string, object>? parameters = null)
    {
        lock (_lock)
        {
            using var connection = Open();
            using var reader = Command(connection, sql, parameters).ExecuteReader();
            var rows = new List<Dictionary<string, object>>();
            while (reader.Read())
            {
                var row = new Dictionary<string, object>();
                for (int i = 0; i < reader.FieldCount; i++)
                    row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                rows.Add(row);
            }
            return rows;
        }
    }
}
