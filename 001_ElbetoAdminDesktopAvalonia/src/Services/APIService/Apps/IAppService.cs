/*
 * Fetches app name-value pairs from the server, returned together with a flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elbeto.Admin.Base.Dtos;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.Apps;

public interface IAppService : IApiService
{
    Task<(List<NameValueDto> apps, bool isUnauthorized)> GetAppsFromServer();
}
