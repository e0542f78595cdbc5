/*
 * Code-behind for the profile screen, which loads the user's profile and news alerts through the
 * view model and lets the user mark ticked alerts as read. The constructor sets the view model as
 * the data context and starts both loads, and the sync button repeats them later. Checkbox
 * handlers add or remove alert ids in the view model's selection. Marking as read sends that
 * selection through the view model, then drops the matching alerts from the bound list. The View
 * button hands off to the navigation service.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using MsBox.Avalonia;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Navigation;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Desktop.Avalonia
{
    public partial class UserProfileView : UserControl
    {
        public readonly UserProfileViewModel _userProfileViewModel;
        public readonly MainWindowViewModel _mainWindowViewModel;
        private readonly INavigationService _navigator;
        private System.Collections.Specialized.NotifyCollectionChangedEventHandler? _emptyStateHandler;

        public bool IsSelected { get; set; }

        /// <summary>
        /// Only loads the markup; every handler below depends on the fields set by the other
        /// constructor.
        /// </summary>
        public UserProfileView()
        {
            InitializeComponent();
        }

        public UserProfileView(UserProfileViewModel userProfileViewModel, MainWindowViewModel mainWindowViewModel,INavigationService navigator) : this()
        {
            _userProfileViewModel = userProfileViewModel;
            _mainWindowViewModel = mainWindowViewModel;
            _navigator = navigator;
            // The data context is set before loading, so bindings to UserProfileData and
            // NewsAlertCount resolve against this view model.
            this.DataContext = _userProfileViewModel;
            GetProfileUserData();
            GetNewsAlertData();
        }

        // Re-reads the News Alert count whenever the list changes.
        private void HookAutoEmptyState()
        {
            // Returns early unless the data context is the profile view model.
            if (DataContext is not UserProfileViewModel model) return;

            void UpdateEmptyState() => _ = model.NewsAlertList.Count;

            UpdateEmptyState();
            // The previous load's handler is replaced, not joined by another.
            model.NewsAlertList.CollectionChanged -= _emptyStateHandler;
            _emptyStateHandler = (_, __) => UpdateEmptyState();
            model.NewsAlertList.CollectionChanged += _emptyStateHandler;
        }

        private async Task GetProfileUserData()
        {
            // When the session has ended, the main window logs out and UserProfileData keeps its
            // previous value.
            var (data, logoutRequired) = await _userProfileViewModel.GetUserProfile();
            if (logoutRequired)
            {
                _mainWindowViewModel.Logout();
                return;
            }
            _userProfileViewModel.UserProfileData = data;
        }
        private async void MarkNewsAlertAsRead_Click(object sender, RoutedEventArgs e)
        {
            // ToList takes a snapshot of the selected ids before the asynchronous update starts.
            var ids = _userProfileViewModel.SelectedNewsAlertIds.ToList();
            await UpdateNewsAlertsReadStatusAsync(ids);
        }
        //sync click 
        private async void sync_click(object sender, RoutedEventArgs e)
        {

            // The profile is fetched first and the alerts after it, one at a time.
            await GetProfileUserData();
            await GetNewsAlertData();
        }

        public async void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Only checkboxes whose Tag holds an int alert id change the selection; any other
            // sender is ignored. IsCheckedChanged reports both ways, so an untick removes the id.
            if (sender is CheckBox checkBox && checkBox.Tag is int id)
            {
                if (checkBox.IsChecked != true)
                {
                    await _userProfileViewModel.RemoveNewsAlertId(id);
                    return;
                }
                await _userProfileViewModel.SelectNewsAlertId(id);
            }
        }
        public async void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.Tag is int id)
            {
                await _userProfileViewModel.RemoveNewsAlertId(id);
            }
        }

        public async Task GetNewsAlertData()
        {
            var (data, logoutRequired) = await _userProfileViewModel.GetAllNewsAlertAsync();
            if (logoutRequired)
            {
                // When logout is required, the current alert list stays as it was.
                return;
            }

            // Clearing before re-adding makes a refresh replace the list instead of appending
            // duplicates.
            _userProfileViewModel.NewsAlertList.Clear();
            foreach (var newsalert in data)
            {
                _userProfileViewModel.AddNewsAlert(newsalert.Id,newsalert.Title,newsalert.Description);
            }

            HookAutoEmptyState();
        }

 
        public async Task<bool> UpdateNewsAlertsReadStatusAsync(List<int> alertIds)
        {
            // An empty selection shows an info box and returns false without calling the view
            // model.
            if (alertIds == null || alertIds.Count == 0)
            {
                await MessageBoxManager
                        .GetMessageBoxStandard("Info", DesktopTrackerMessage.NoValidAlertIdFound)
                        .ShowAsync();
                return false;
            }          
            // The view model marks its own selection, so alertIds is used only for the empty check
            // and the removal below.
            bool result= await _userProfileViewModel.MarkSelectedNewsAlertsAsReadAsync();
            if (!result)
            {
                await MessageBoxManager
                        .GetMessageBoxStandard("Info", DesktopTrackerMessage.NoValidAlertIdFound)
                        .ShowAsync();
                return false;
            }
            // The constructor set the data context to this same view model.
            var vm = this.DataContext as UserProfileViewModel;

            // Remove the marked items from the UI’s ObservableCollection:
            if (vm == null)
                return false;
            // Matches are copied into a list first, because removing items while enumerating the
            // collection would throw.
            var itemsToRemove = vm.NewsAlertList
                            .Where(alert => alertIds.Contains(alert.Id))
                            .ToList();

            // For example, with alerts 1, 2 and 3 shown and alertIds [2, 3], only alert 1 remains.
            foreach (var removeAlert in itemsToRemove)
            {
                vm.NewsAlertList.Remove(removeAlert);
            }

            return true;
        }

        private void ViewNewsAlerts_Click(object sender, RoutedEventArgs e)
        {
            _navigator.Navigate<NewsAlertsWindow>();
        }
    }
}
