/*
 * Loads news alerts from the server together with a flag, and marks a batch of alert ids as read.
 */
using Avalonia.Controls;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elbeto.Admin.Base.Dtos;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.NewsAlert
{
    public interface INewsAlertService : IApiService
    {
        Task<(List<NewsAlertDto> Data, bool unauthorized)> GetAllNewsAlertAsync();
        Task<bool> MarkAlertsAsReadAsync(List<long> alertIds);
    }
}
