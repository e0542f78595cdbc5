/*
 * Fetches the current user's unread news alerts from the admin server and marks chosen alerts as
 * read for this machine. In the fetch result, an empty list means success with nothing unread.
 * Null with the flag set means a 401 or 403, and null without it means any other failure.
 */
using System.Net;
using System.Text.Json;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Models.Authentication;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.NewsAlert
{
    public class NewsAlertService : INewsAlertService, IApiService
    {
        public async Task<(List<NewsAlertDto>? Data, bool unauthorized)> GetAllNewsAlertAsync()
        {
            var resp = await APIRequestHelper.GetAPI( ApiUrlHelper.AvaloniaUrls.NewsAlert.GetUnreadNewsAlerts,
                DesktopTrackerMessage.NewsAlertNotfound);

            // Only a 200 is parsed; another 2xx such as 204 falls through to the plain failure
            // result.
            if (resp.IsSuccessStatusCode && resp.StatusCode == HttpStatusCode.OK)
            {
                var json = await resp.Content.ReadAsStringAsync();

                var settings = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };

                var obj = JsonSerializer.Deserialize<AuthenticateApiResponseModel<PagedResultDto<NewsAlertWrapper>>>(json, settings);
                // Each paged item wraps its alert, so the wrapper is unpacked; a null Result or
                // Items yields an empty list rather than null.
                var list = obj?.Result?.Items?.Select(x => x.NewsAlert).ToList();
                return (list ?? new List<NewsAlertDto>(), false);
            }

            if (resp.StatusCode == HttpStatusCode.Unauthorized || resp.StatusCode == HttpStatusCode.Forbidden)
            {
                return (null, true);
            }

            return (null, false);
        }

        public async Task<bool> MarkAlertsAsReadAsync(List<long> alertIds)
        {
            // Null or empty input returns false without a request, the same result a server
            // failure gives.
            if (alertIds == null || !alertIds.Any())
            {
                return false;
            }

            var response = await APIRequestHelper.PostAPI<MarkNewsAlertAsReadDto>(
                new MarkNewsAlertAsReadDto() { NewsAlertIds = alertIds.Select(id => (int)id).ToList(), MachineName = Environment.MachineName },
                ApiUrlHelper.AvaloniaUrls.NewsAlert.MarkNewsAlertAsRead,
                DesktopTrackerMessage.FailedToMarkAlertsAsRead);

            // True for any 2xx status; the response body is not read.
            return response.IsSuccessStatusCode;
        }
    }
}
