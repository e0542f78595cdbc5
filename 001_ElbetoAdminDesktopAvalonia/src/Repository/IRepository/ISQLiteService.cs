/*
 * Table-level SQLite operations in which a row is a dictionary from column name to value and every
 * read names the columns it returns. Single-row reads hand back one dictionary and multi-row reads
 * return a list of them.
 */
using System.Collections.Generic;

namespace Elbeto.Admin.Desktop.Avalonia.Repository.IRepository
{
    public interface ISQLiteService : IDbOnlyService
    {
         void CreateTable(string tableName, Dictionary<string, string> columns);
         void Insert(string tableName, Dictionary<string, object> values);
         /// <summary>
         /// keyColumns names the columns that identify the existing row this call matches on.
         /// </summary>
         void InsertOrUpdate(string tableName, Dictionary<string, object> values, List<string> keyColumns);
         void Truncate(string tableName);
         Dictionary<string, object> GetLatest(string tableName, List<string> columns);
         void Delete(string tableName, Dictionary<string, object> whereConditions);
         List<Dictionary<string, object>> GetAll(string tableName, List<string> columns);
         Dictionary<string, object> GetById(string tableName, List<string> columns, long id);
         /// <summary>
         /// The filter is passed as clause text; parameters defaults to null for clauses that bind
         /// no values.
         /// </summary>
         List<Dictionary<string, object>> GetByPredicate(string tableName, List<string> columns, string whereClause, Dictionary<string, object> parameters=null);
         void Drop(string tableName);

    }
}
