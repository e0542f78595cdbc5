/*
 * Fetches the project list with one GET and returns it with a flag that is true only for a 401 or
 * 403 response. Any other non-success status logs a warning and returns (null, false).
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Models.Authentication;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.Projects
{
    public class ProjectService : IProjectService, IApiService
    {
        private readonly ILoggerService _logger;

        public ProjectService(ILoggerService logger)
        {
            _logger = logger;
            _logger.Logger.Info("ProjectService initialized");
        }

        /// <summary>
        /// The second item is the unauthorized flag; a null list with false means either a non-auth
        /// failure or an empty Result, and exceptions from the request or the parsing are not
        /// caught here.
        /// </summary>
        public async Task<(List<ProjectDetailsDto>?, bool)> GetProjectsFromServer()
        {
            _logger.Logger.Info("Fetching projects from server...");

            var response = await APIRequestHelper.GetAPI(
                ApiUrlHelper.AvaloniaUrls.ProjectManagement.GetProjectsAPI,
                "Failed To Retrieve Projects"
            );

            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                {
                    return (null, true);
                }

                _logger.Logger.Warn($"Project fetch failed. Status: {response.StatusCode}");
                return (null, false);
            }

            // Unlike the settings and profile calls, any 2xx status is parsed here, not only 200.
            var jsonStringResponse = await response.Content.ReadAsStringAsync();

            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };

            // Result can be null even on success, for example when the response has no result
            // field; that case is logged as a warning but still returned as (null, false).
            var apiResponse = JsonSerializer.Deserialize<AuthenticateApiResponseModel<List<ProjectDetailsDto>>>(jsonStringResponse, options);

            if (apiResponse?.Result != null)
            {
                _logger.Logger.Info($"Received {apiResponse.Result.Count} projects from server.");
            }
            else
            {
                _logger.Logger.Warn("Server returned no project data.");
            }

            // An empty list is returned as it is, after being logged as 0 projects.
            return (apiResponse?.Result, false);
        }
    }
}
