/*
 * Fetches the list of tracked applications from the server with one GET request and returns a
 * tuple of the parsed list and an unauthorized flag. Callers tell the cases apart by the flag. A
 * 401 or 403 sets it. Any other failure, including a body that cannot be parsed, returns a null
 * list with the flag false.
 */
using System.Net;
using System.Text.Json;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.Apps;

public class AppService : IAppService, IApiService
{
    private readonly ILoggerService _logger;

    public AppService(ILoggerService logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _logger.Logger.Info("AppService initialized");
    }

    public async Task<(List<NameValueDto> apps, bool isUnauthorized)> GetAppsFromServer()
    {
        _logger.Logger.Info("Fetching apps from server...");
        var response = await APIRequestHelper.GetAPI(ApiUrlHelper.AvaloniaUrls.TrackerLog.GetAppsData, "Failed to retrieve apps");

        if (!response.IsSuccessStatusCode)
        {
            // 401 and 403 both set the flag, and unlike the other failure paths they return
            // without writing a log entry.
            if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
                return (null!, true);

            _logger.Logger.Warn($"App fetch failed. Status: {response.StatusCode}");
            return (null!, false);
        }

        try
        {
            var result = JsonSerializer.Deserialize<ApiResponseWrapper<List<NameValueDto>>>(await response.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            if (result?.Result != null)
            {
                _logger.Logger.Info($"Received {result.Result.Count} apps from server.");
            }
            else
            {
                _logger.Logger.Warn("Server returned no app data.");
            }

            // A body that deserializes to null, or has a null Result, gives the same (null, false)
            // as a failed request, so callers cannot tell the two apart.
            return (result?.Result!, false);
        }
        catch (Exception ex)
        {
            _logger.Logger.Error(ex, "Failed to parse apps response from server.");
            return (null!, false);
        }
    }
}
