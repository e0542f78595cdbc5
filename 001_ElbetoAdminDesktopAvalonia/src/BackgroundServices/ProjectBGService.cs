/*
 * Refreshes the local project table from the server once a day. ExecuteAsync waits on a 24-hour
 * periodic timer, so the first refresh happens a day after the host starts, and each tick awaits
 * SyncProjects and logs its failure. SyncProjects does nothing when no user id is stored or the
 * internet check fails. It logs the user out on an unauthorized reply and replaces the stored
 * projects with a non-empty server list.
 */
using Microsoft.Extensions.Hosting;
using System;
using System.Threading;
using System.Threading.Tasks;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Base.Services;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Projects;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Desktop.Avalonia.BackgroundServices
{
    public class ProjectBGService : BackgroundService
    {
        private readonly IProjectRepository _projectRepository;
        private readonly IProjectService _projectService;
        private readonly IUserProfileRepository _userProfileRepository;
        private readonly MainWindowViewModel _mainWindowViewModel;

        public ProjectBGService(IProjectRepository projectRepository, IProjectService projectService, MainWindowViewModel mainWindowViewModel, IUserProfileRepository userProfileRepository)
        {
            _projectRepository = projectRepository;
            _projectService = projectService;
            _userProfileRepository = userProfileRepository;
            _mainWindowViewModel = mainWindowViewModel;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // PeriodicTimer never ticks at start; the first tick comes after one full period.
            using var timer = new PeriodicTimer(TimeSpan.FromHours(24));


            while (await timer.WaitForNextTickAsync(stoppingToken))
            {
                // A failed sync is logged and the next day's tick still comes.
                try { await SyncProjects(); }
                catch (Exception ex) { LoggerService.LogToDesktopAuditFile("Project sync failed", ex); }
            }
        }

        private async Task SyncProjects()
        {
            // A stored user id of 0 skips the sync entirely.
            if (_userProfileRepository.GetUserId() == 0)
            {
                return;
            }
            if (await InternetCheckerHelper.CheckFullInternetConnectionAsync())
            {
                (List<ProjectDetailsDto> projects, bool isUnauthorize) = await _projectService.GetProjectsFromServer();
                // Logout does not end the method, so a non-empty list that came back with the flag
                // is still stored below.
                if (isUnauthorize)
                {
                    _mainWindowViewModel.Logout();
                }
                // A null or empty result keeps the existing rows, because truncation only happens
                // when there is something to replace them with.
                if (projects != null && projects.Count > 0)
                {
                    _projectRepository.Truncate();
                    foreach (var project in projects)
                    {
                        // Dates are stored as ISO 8601 round-trip ("o") strings; a missing date
                        // stays null.
                        var projectDict = new Dictionary<string, object>
                        {
                            { "ProjectId", project.Id },
                            { "Name", project.Name },
                            { "Description", project.Description },
                            { "StartDate", project.StartDate?.ToString("o") },
                            { "EndDate", project.EndDate?.ToString("o") },
                            { "TotalTime", project.TotalTime },
                            { "Status", project.Status }
                        };
                        _projectRepository.AddOrUpdateProject(projectDict);
                    }
                }
            }
        }
    }
}
