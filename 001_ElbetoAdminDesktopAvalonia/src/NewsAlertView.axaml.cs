/*
 * Code-behind for a single news alert screen. The Close button chooses the next screen from the
 * view model's IsDashboardHit flag and navigates there through the injected navigator. It then
 * starts a reload of the alert list held by the profile view model. The parameterless constructor
 * leaves both fields null, so navigation and refresh need the two-argument constructor.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Navigation;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Desktop.Avalonia
{
    public partial class NewsAlertView : UserControl
    {
        private readonly INavigationService _navigator;
        public readonly UserProfileViewModel _userProfileViewModel;
        public NewsAlertView()
        {
            InitializeComponent();
        }
        public NewsAlertView(INavigationService navigator, UserProfileViewModel userProfileViewModel) : this()
        {
            _navigator = navigator;
            _userProfileViewModel = userProfileViewModel;
        }

        private void OnWindowDeactivated(object? sender, EventArgs e)
        {
            ViewNewsAlerts();
        }
        protected void CloseNewsAlert_Click(object sender, RoutedEventArgs e)
        {
            // Without a NewsAlertViewModel as DataContext the click does nothing, not even a
            // refresh.
            if (DataContext is not NewsAlertViewModel viewModel)
                return;

            // Only an explicit false returns to the alert list; any other value opens the
            // dashboard.
            if (viewModel.IsDashboardHit == false)
                ViewNewsAlerts();
            else
                ViewDashboard();

            // The task is discarded, so the handler returns and navigation happens before the list
            // is reloaded.
            _ = RefreshNewsAlerts();
        }
        private void ViewDashboard()
        {
            _navigator.Navigate<DashboardView>();

        }
        private void ViewNewsAlerts()
        {

            _navigator.Navigate<NewsAlertsWindow>();

        }
        private async Task RefreshNewsAlerts()
        {
            var (filteredData, isLogoutRequired) = await _userProfileViewModel.GetAllNewsAlertAsync();
            // When logout is required the existing list is left as it was.
            if (isLogoutRequired)
                return;

            // Clearing and refilling keeps the same NewsAlertList instance instead of replacing
            // it.
            _userProfileViewModel.NewsAlertList.Clear();
            foreach (var item in filteredData)
                _userProfileViewModel.NewsAlertList.Add(item);
        }
    }
}
