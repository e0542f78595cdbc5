/*
 * Persists permission names mapped to granted flags; IsGranted answers for one name, and
 * ClearPermissions drops the saved set.
 */
using System.Collections.Generic;

namespace Elbeto.Admin.Desktop.Avalonia.Repository.IRepository
{
    public interface IPermissionRepository : IDbOnlyService
    {
        void SavePermissions(Dictionary<string, bool> permissions);
        Dictionary<string, bool> GetAllPermissions();
        bool IsGranted(string permissionName);
        void ClearPermissions();
    }
}
