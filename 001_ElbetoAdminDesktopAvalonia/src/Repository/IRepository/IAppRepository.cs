/*
 * Stores app rows as column-name dictionaries, replaces them all through ClearApps, and looks up
 * an app by name, which returns a nullable id.
 */
using System.Collections.Generic;

namespace Elbeto.Admin.Desktop.Avalonia.Repository.IRepository
{
    public interface IAppRepository : IDbOnlyService
    {
        void AddOrUpdateApp(Dictionary<string, object> values);
        List<Dictionary<string, object>> GetAllApps();
        void ClearApps();
        long? GetAppIdByName(string appName);
    }

}
