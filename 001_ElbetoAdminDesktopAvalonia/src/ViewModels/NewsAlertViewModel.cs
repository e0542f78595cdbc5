/*
 * Holds one news alert for display and lets the view close it, either after the server
 * acknowledges the alert as read or directly. The view subscribes to RequestClose, and both paths
 * raise it. A failed acknowledgement shows an info box instead and keeps the alert open.
 */
using System;
using System.Threading.Tasks;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.NewsAlert;

namespace Elbeto.Admin.Desktop.Avalonia.ViewModels
{
    public class NewsAlertViewModel
    {
        private readonly INewsAlertService _newsAlertService;
        public int AlertId { get; }
        public string Title { get; }
        public string Description { get; }
        public bool IsDashboardHit { get; set; }
        public event Action RequestClose;
        public NewsAlertViewModel(int alertId, string title, string description, bool isDashboardHit, INewsAlertService newsAlertService)
        {
            AlertId = alertId;
            Title = title;
            Description = description;
            IsDashboardHit = isDashboardHit;
            _newsAlertService = newsAlertService;
        }

        /// <summary>
        /// Sends this single alert id as a one-item list, with the int id widened to long.
        /// </summary>
        public async Task MarkAsReadAsync()
        {
            var markAsReadResponse = await _newsAlertService.MarkAlertsAsReadAsync(new System.Collections.Generic.List<long> { AlertId });
            if (markAsReadResponse)
            {
                RequestClose?.Invoke();
            }
            else
            {
                await MsBox.Avalonia.MessageBoxManager.GetMessageBoxStandard("Info", DesktopTrackerMessage.NoValidAlertIdFound).ShowAsync();
            }
        }
        public void Close()
        {
            RequestClose?.Invoke();
        }
    }
}
