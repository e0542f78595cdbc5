/*
 * Code-behind for the dashboard control. It makes the dashboard view model the data context and
 * mirrors the shared tracker's running state onto the start/stop button. It passes the typed
 * activity, the chosen mode and screenshot-dot clicks into shared tracker state or the view model.
 * Starting and stopping go through the hosting main window, and the button is repainted both after
 * a click and whenever the shared tracker reports a state change. News alerts are loaded from the
 * user profile view model on construction and on sync, replacing the dashboard's alert list each
 * time. Handlers assume the full constructor ran, since the parameterless one leaves both view
 * models unset.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using System;
using System.Threading.Tasks;
using Elbeto.Admin.Base.Enums;
using Elbeto.Admin.Desktop.Avalonia;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Navigation;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Desktop.Avalonia
{
    public partial class DashboardView : UserControl
    {
        public readonly UserProfileViewModel _userProfileViewModel;
        private readonly INavigationService _navigator; 
        /// <summary>
        /// Assigned only by the full constructor, which also makes it the data context, so bindings
        /// and handlers read the same instance.
        /// </summary>
        public DashboardViewModel? _dashboardViewModel { get; set; }

        #region Constructor
        // Parameterless constructor required for XAML previewer  
        public DashboardView()
        {
            InitializeComponent();
        }

        public DashboardView(DashboardViewModel dashboardViewModel,UserProfileViewModel userProfileViewModel, INavigationService navigator)
            : this()
        {
            // Day and month names follow the current culture.
            txtDate.Text = DateTime.Now.ToString("dddd, dd MMM");
            _dashboardViewModel = dashboardViewModel;
            _userProfileViewModel = userProfileViewModel;
          
            _navigator = navigator;
            this.DataContext = _dashboardViewModel;
           
            // The handler reposts to the UI thread, so the shared timer may raise this event from
            // any thread.
            SharedTimer.TrackerStateChanged += OnTrackerStateChanged;
            // Paints the button to match the current state, since tracking may already be running
            // when the view is created.
            SetStartStopBtnProperties();
            // Not awaited: the constructor returns and sets isInitialized before the auto-start
            // check finishes.
            _dashboardViewModel.CheckAutoStart();
            _dashboardViewModel.isInitialized = true;
            _ = GetNewsAlertData();
        }
        #endregion
        private void OnTrackerStateChanged()
        {
            Dispatcher.UIThread.Post(() => SetStartStopBtnProperties());
        }

        private async void StartStopBtn_Click(object? sender, RoutedEventArgs e)
        {
            // Blocks only starting. Whitespace-only activity counts as empty, and stopping needs
            // no activity.
            if (!SharedTimer.IsStart && string.IsNullOrWhiteSpace(SharedTimer.Activity))
            {
                var messageBox = MessageBoxManager.GetMessageBoxStandard(
                    DesktopTrackerMessage.WarningTitle,
                    DesktopTrackerMessage.EnterActivityBeforeStart,
                    ButtonEnum.Ok, Icon.Warning);

                await messageBox.ShowAsync();
                return;
            }
            // If the control is not hosted in a MainWindow, the tracker calls are skipped but the
            // button is still repainted below.
            var mainWindow = TopLevel.GetTopLevel(this) as MainWindow;

            if (!SharedTimer.IsStart)
            { 
                // Commits the typed text as the shown activity before tracking starts, the same
                // step Enter and Switch perform.
                _dashboardViewModel.Activity = _dashboardViewModel.ActivityText;
                mainWindow?.StartTracker();
            }
            else
                mainWindow?.StopTracker();

            SetStartStopBtnProperties();
        }

        #region Private Methods
        /// <summary>
        /// Overrides the XAML's initial content and resource brush with fixed colors chosen from
        /// the shared running flag.
        /// </summary>
        private void SetStartStopBtnProperties()
        {
            if (SharedTimer.IsStart)
            {
                StartStopBtn.Content = "Stop";
                StartStopBtn.Background = Brushes.Red;
            }
            else
            {
                StartStopBtn.Content = "Start";
                StartStopBtn.Background = Brushes.Blue;
            }
        }

        private void Activity_TextChanged(object? sender, TextChangedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                SharedTimer.Activity = textBox.Text;
            }
        }

        private void ActivityTextBox_KeyDown(object? sender, KeyEventArgs e)
        {
            // Only Enter commits the activity. Other keys pass through unhandled, and marking
            // Enter handled stops it from going any further.
            if (e.Key != Key.Enter)
                return;

            if (sender is not TextBox)
                return;

            _dashboardViewModel.Activity = _dashboardViewModel.ActivityText;
            e.Handled = true;
        }

        private void ActivityType_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox comboBox && comboBox.SelectedItem is ComboBoxItem selectedListItem)
            {
                // Matches on the item's text, so "Meeting" maps to LogForEnum.Meeting. Any other
                // text leaves the mode as it was, but captured images are still cleared.
                switch (selectedListItem.Content)
                {

                    case "Working":
                        SharedTimer.CurrentAppMode = LogForEnum.Working;
                        break;

                    case "Private":
                        SharedTimer.CurrentAppMode = LogForEnum.Private;
                        break;

                    case "Meeting":
                        SharedTimer.CurrentAppMode = LogForEnum.Meeting;
                        break;
                }
                SharedTimer.ClearCapturedImages();
                // Trigger UI update
                _dashboardViewModel?.RefreshModeText();
            }
        }

        private void Dot_Clicked(object sender, PointerPressedEventArgs e)
        {
            if (sender is Border dot)
            {
                // Dot Tags are "0" to "4" in the markup, so a click on the third dot sets
                // SelectedIndex to 2. A Tag that does not parse is ignored.
                if (int.TryParse(dot.Tag?.ToString(), out int index))
                {
                    _dashboardViewModel.SelectedIndex = index;
                }
            }
        }

        private async void LatestScreenshot_Clicked(object sender, PointerPressedEventArgs e)
        {
            if (_dashboardViewModel.LatestScreenshot is null)
                return;

            // Load icon
            var iconUri = new Uri("avares://Elbeto.Admin.Desktop.Avalonia/Resources/Images/window_logo.ico");
            WindowIcon? icon = null;
            // The bitmap is built while the stream is open, so the using block can close the
            // stream afterwards.
            using (var stream = global::Avalonia.Platform.AssetLoader.Open(iconUri))
            {
                icon = new WindowIcon(new Bitmap(stream));
            }

            var imageWindow = new Window
            {
                Width = 1200,
                Height = 800,
                Title = "Image Preview",
                Icon = icon, // Set the window icon here
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new ScrollViewer
                {
                    Content = new Image
                    {
                        Source = _dashboardViewModel.LatestScreenshot,
                        Stretch = Stretch.Uniform
                    }
                }
            };

            // Modal when hosted in a window. Otherwise the preview opens non-modal, and
            // CenterOwner has no owner to center on.
            if (TopLevel.GetTopLevel(this) is Window owner)
            {
                await imageWindow.ShowDialog(owner);
            }
            else
            {
                imageWindow.Show();
            }
        }

        private async void SyncBtn_Click(object sender, RoutedEventArgs e)
        {
            // Runs the dashboard sync, then reloads news alerts.
            _dashboardViewModel.syncTrackerDashboard();
            await GetNewsAlertData();
        }

        /// <summary>
        /// Both buttons share the same grid cell, so exactly one of Start/Stop and Switch is
        /// visible. The method has no awaits and completes synchronously.
        /// </summary>
        public async void ApplyZeroClickUI()
        {
            if (SharedTimer.isZeroClickEnable == true)
            {
                StartStopBtn.IsVisible = false;
                SwitchButton.IsVisible = true;

            }
            else 
            {
                StartStopBtn.IsVisible = true;
                SwitchButton.IsVisible = false;
            }
        }

        private async void Switch_Click(object sender, RoutedEventArgs e)
        {
            // Changes only the shown activity and leaves tracker state untouched.
            _dashboardViewModel.Activity = _dashboardViewModel.ActivityText;
        }

        #endregion
        public async Task GetNewsAlertData()
        {
            var (allNewsAlertList, isLogoutRequired) = await _userProfileViewModel.GetAllNewsAlertAsync();
            // When logout is required the existing alerts stay as they were.
            if (isLogoutRequired)
                return;

            // Clears the list and refills it item by item, so bound views see it empty before the
            // new alerts arrive.
            _dashboardViewModel.NewsAlertList.Clear();
            foreach (var newsAlert in allNewsAlertList)
            {
                _dashboardViewModel.NewsAlertList.Add(newsAlert);
            }
        }
        private async void sync_click(object sender, RoutedEventArgs e)
        {
            // Reloads alerts only, without the dashboard sync.
            await GetNewsAlertData();
        }

        private void ViewNewsAlerts_Click(object? sender, RoutedEventArgs e)
        {
            _navigator.Navigate<NewsAlertsWindow>();
        }
    }
}
