/*
 * Code-behind for the news alert page, driven by the shared UserProfileViewModel whose
 * NewsAlertList is bound to the item list. The main constructor stores its services, sets
 * DataContext, ties the empty-state note and the mark-all button to the list's count, and starts a
 * load from the server. Marking all read, syncing and partial updates each change the list, and
 * every change re-runs the empty-state check. Opening an alert, by a row click or by its View
 * button, builds a NewsAlertViewModel from the row's NewsAlertDto, starts its mark-as-read call
 * and navigates to the detail view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Navigation;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.NewsAlert;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;
using Elbeto.Admin.Desktop.Avalonia;

namespace Elbeto.Admin.Desktop.Avalonia
{
    public partial class NewsAlertsWindow : UserControl
    {
        /// <summary>
        /// Same object as DataContext, so the handlers' DataContext checks and this field reach the
        /// same NewsAlertList.
        /// </summary>
        public readonly UserProfileViewModel _userProfileViewModel;
        private readonly INavigationService _navigator;
        /// <summary>
        /// Passed into every NewsAlertViewModel built when an alert is opened.
        /// </summary>
        private INewsAlertService _newsAlertService;

        // Empty constructor needed for XAML
        public NewsAlertsWindow()
        {
            InitializeComponent();
        }

        // Constructor with DataContext
        public NewsAlertsWindow(UserProfileViewModel userProfileViewModel, INavigationService navigator, INewsAlertService newsAlertService) : this()
        {
            _userProfileViewModel = userProfileViewModel;
            _newsAlertService = newsAlertService;
            _navigator = navigator;
            // Must come before HookAutoEmptyState, which returns without hooking anything when
            // DataContext is not a UserProfileViewModel.
            DataContext = _userProfileViewModel;
            HookAutoEmptyState();
            // Runs after the hook, so its Clear and Add calls already update the empty state.
            RefreshNewsAlerts();
        }

        /// <summary>
        /// Subscribes to CollectionChanged, so any Clear, Add or Remove toggles the controls. For
        /// example, a count of 0 shows EmptyStateText and hides MarkAsReadButton.
        /// </summary>
        private void HookAutoEmptyState()
        {
            if (DataContext is not UserProfileViewModel model)
                return;

            // Either lookup can come back null, so UpdateVisibility checks each control before
            // setting it.
            var emptyText = this.FindControl<TextBlock>("EmptyStateText");
            var markButton = this.FindControl<Button>("MarkAsReadButton");

            void UpdateVisibility()
            {
                bool isEmpty = model.NewsAlertList.Count == 0;

                if (emptyText != null)
                    emptyText.IsVisible = isEmpty;

                if (markButton != null)
                    markButton.IsVisible = !isEmpty;
            }

            // Run once at startup
            UpdateVisibility();

            // Auto-run whenever the collection changes
            model.NewsAlertList.CollectionChanged += (_, __) => UpdateVisibility();
        }


        /// <summary>
        /// Acts on every alert shown in the list, not only the checked ones.
        /// </summary>
        private async void MarkNewsAlertAsRead_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is not UserProfileViewModel model)
                return;

            // 1. Collect all alert IDs from the current UI list
            var alertIds = model.NewsAlertList
                .Select(a => a.Id)
                .ToList();

            // An empty list returns without a call and without a message.
            if (alertIds.Count == 0)
                return;

            // 2. Call API to mark them as read
            bool updated = await _userProfileViewModel.MarkAllNewsAlertsAsReadAsync(alertIds);

            // On failure the list stays as it was, so the user can try again.
            if (!updated)
            {
                await MessageBoxManager.GetMessageBoxStandard(
                    "Info",
                    DesktopTrackerMessage.NoValidAlertIdFound,
                    ButtonEnum.Ok,
                    Icon.None
                ).ShowAsync();
                return;
            }

            // 3. Update UI
            model.NewsAlertList.Clear();
        }


        private async void Sync_Click(object? sender, RoutedEventArgs e)
        {
            await RefreshNewsAlerts();
        }

        /// <summary>
        /// Replaces the list with the server's copy. For example, three alerts give one Clear and
        /// then three Add events.
        /// </summary>
        private async Task RefreshNewsAlerts()
        {
            var (newsAlerts, isLogoutRequired) = await _userProfileViewModel.GetAllNewsAlertAsync();

            // When logout is required the list that is already shown stays untouched.
            if (isLogoutRequired)
                return;

            _userProfileViewModel.NewsAlertList.Clear();

            foreach (var alert in newsAlerts)
            {
                _userProfileViewModel.NewsAlertList.Add(alert);
            }
        }



        /// <summary>
        /// Only a Tag holding an int id is forwarded to the view model's selection. Any other Tag
        /// is ignored.
        /// </summary>
        public async void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox cb && cb.Tag is int id)
                await _userProfileViewModel.SelectNewsAlertId(id);
        }

        public async void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox cb && cb.Tag is int id)
                await _userProfileViewModel.RemoveNewsAlertId(id);
        }


        /// <summary>
        /// The button sits inside the item template, so its DataContext is that row's NewsAlertDto.
        /// </summary>
        private async void MarkSingleNewsAlertAsRead_Click(object? sender, RoutedEventArgs e)
        {
            if (sender is not Button btn)
                return;

            if (btn.DataContext is not NewsAlertDto dto)
                return;

            var vm = new NewsAlertViewModel(dto.Id, dto.Title, dto.Description, false, _newsAlertService);

            ViewNewsAlert(vm);
        }

        /// <summary>
        /// The view model call takes no ids, so the ids it marks come from its own selection.
        /// alertIds only decides which rows leave the list. For example, with rows 1, 2 and 3 and
        /// alertIds [2,3], only row 1 stays.
        /// </summary>
        public async Task<bool> UpdateNewsAlertsReadStatusAsync(List<int> alertIds)
        {
            if (alertIds == null || alertIds.Count == 0)
            {
                await MessageBoxManager.GetMessageBoxStandard(
                    "Info",
                    DesktopTrackerMessage.NoValidAlertIdFound,
                    ButtonEnum.Ok,
                    Icon.None
                ).ShowAsync();

                return false;
            }

            // 1. Update remote/service layer
            bool updated = await _userProfileViewModel.MarkSelectedNewsAlertsAsReadAsync();

            if (!updated)
            {
                await MessageBoxManager.GetMessageBoxStandard(
                    "Info",
                    DesktopTrackerMessage.NoValidAlertIdFound,
                    ButtonEnum.Ok,
                    Icon.None
                ).ShowAsync();

                return false;
            }

            // 2. Update UI list so no old alerts remain visible
            if (this.DataContext is not UserProfileViewModel vm)
                return false;

            // ToList takes a snapshot first, so the collection is not changed while it is being
            // enumerated.
            var removableItems = vm.NewsAlertList
                .Where(a => alertIds.Contains(a.Id))
                .ToList();

            foreach (var item in removableItems)
            {
                vm.NewsAlertList.Remove(item);
            }

            return true;
        }

        /// <summary>
        /// Navigates back to UserProfileView.
        /// </summary>
        private void BackToUserProfile_Click(object? sender, RoutedEventArgs e)
        {
            _navigator.Navigate<UserProfileView>();
        }

        private void NewsAlertRow_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (sender is not Border border)
                return;

            if (border.DataContext is not NewsAlertDto dto)
                return;

            var vm = new NewsAlertViewModel(
                dto.Id,
                dto.Title,
                dto.Description,
                false,
                _newsAlertService
            );

            ViewNewsAlert(vm);
        }


        private void ViewNewsAlert(NewsAlertViewModel vm)
        {
            // The returned task is not awaited, so navigation goes ahead straight away.
            vm.MarkAsReadAsync();
            _navigator.Navigate<NewsAlertView>(vm);
        }


    }
}
