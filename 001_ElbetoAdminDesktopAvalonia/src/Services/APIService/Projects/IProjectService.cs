/*
 * Fetches project details from the server as a list paired with a flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elbeto.Admin.Base.Dtos;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.Projects;

public interface IProjectService : IApiService
{
    Task<(List<ProjectDetailsDto>, bool)> GetProjectsFromServer();
}
