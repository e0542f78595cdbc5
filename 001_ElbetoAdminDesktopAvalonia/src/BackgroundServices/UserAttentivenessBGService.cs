/*
 * Every 30 minutes, asks the user attentiveness view model to retry log submissions that have not
 * yet reached the server. Each retry is awaited before the next wait begins.
 */
using Microsoft.Extensions.Hosting;
using System.Threading;
using System.Threading.Tasks;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Desktop.Avalonia.BackgroundServices
{
    public class UserAttentivenessBGService : BackgroundService
    {
        private readonly UserAttentivenessViewModel _userAttentivenessViewModel;

        public UserAttentivenessBGService(UserAttentivenessViewModel userAttentivenessViewModel)
        {
            _userAttentivenessViewModel = userAttentivenessViewModel;

        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Check every 30 minutes for unsubmitted logs and retry
            using var timer = new PeriodicTimer(TimeSpan.FromMinutes(30));

            // If a retry takes longer than 30 minutes, the next wait returns at once, because
            // PeriodicTimer merges missed ticks into one.
            while (await timer.WaitForNextTickAsync(stoppingToken))
            {
                await _userAttentivenessViewModel.RetryUnsubmittedLogsAsync();
            }
        }
    }
}
