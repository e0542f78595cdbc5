/*
 * Keeps the signed-in user's id and token locally; a read returns them as a column dictionary, and
 * GetUserId returns the user id as a long.
 */
using System.Collections.Generic;

namespace Elbeto.Admin.Desktop.Avalonia.Repository.IRepository
{
    public interface IDesktopAuthenticationRepository : IDbOnlyService
    {
        Dictionary<string, object> GetAuthentication();
        void ClearAuthentication();
        void SaveAuthentication(string userId, string token);
        long GetUserId();
        void LogoutAndClearData();
    }

}
