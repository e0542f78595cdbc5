/*
 * Stores and reads project rows as column-name dictionaries, fetched one at a time by integer id
 * or all at once, and emptied by Truncate.
 */
using System.Collections.Generic;

namespace Elbeto.Admin.Desktop.Avalonia.Repository.IRepository
{
    public interface IProjectRepository : IDbOnlyService
    {
        void AddOrUpdateProject(Dictionary<string, object> values);
        Dictionary<string, object> GetProjectById(int projectId);
        List<Dictionary<string, object>> GetAllProjects();
        void Truncate();
    }

}
