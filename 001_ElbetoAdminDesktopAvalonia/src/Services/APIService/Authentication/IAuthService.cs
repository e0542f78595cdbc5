/*
 * Server sign-in contract: log in with credentials or with a desktop auth token, and both return a
 * response that wraps an authenticate result. It also has a settings fetch with the same
 * DTO-and-flag shape as ISettingService.
 */
using System.Net.Http.Json;
using System.Threading.Tasks;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Desktop.Avalonia.Models.Authentication;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.Authentication
{
    public interface IAuthService : IApiService
    {
        Task<AuthenticateApiResponseModel<AuthenticateResultModel>> LoginAsync(LoginModel loginData);
        Task<AuthenticateApiResponseModel<AuthenticateResultModel>> LoginWithDesktopAuthTokenAsync(DesktopAuthTokenRequestModel input);
        Task<(TrackerSettingsDto Result, bool Unauthorized)> GetTrackerSettingsAsync();
    }
}
