/*
 * Fetches the user's profile details from the server as a DTO paired with a flag.
 */
using System.Threading.Tasks;
using Elbeto.Admin.Base.Dtos;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.UserProfile
{
    public interface IUserProfileService : IApiService
    {
        Task<(UserProfileDetailsDto UserProfileDetailsDto, bool IsUnauthorized)> GetUserProfileAsync();
    }
}
