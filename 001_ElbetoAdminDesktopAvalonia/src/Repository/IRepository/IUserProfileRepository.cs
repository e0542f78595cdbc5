/*
 * Saves and reads the user profile as a column dictionary, with GetUserId and LogoutAndClearData
 * members that mirror the authentication repository.
 */
using System.Collections.Generic;
using Elbeto.Admin.Base.Dtos;

namespace Elbeto.Admin.Desktop.Avalonia.Repository.IRepository
{
    public interface IUserProfileRepository : IDbOnlyService
    {
        void SaveUserProfile(UserProfileDetailsDto trackerUserProfileModel);
        void ClearUserProfile();
        Dictionary<string, object> GetUserProfile();
        long GetUserId();
        void LogoutAndClearData();
    }
}
