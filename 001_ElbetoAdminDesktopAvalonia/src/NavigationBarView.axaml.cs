/*
 * Routes every navigation button click through one shared handler, which highlights the clicked
 * button and then asks the hosting MainWindow to navigate. The highlight is tracked in a single
 * field, so only one button is white at a time, and Home starts selected. Logout navigates without
 * taking the highlight. Logout visibility follows a shared zero-click flag, but only when
 * ApplyZeroClickUI is called.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Themes.Fluent;
using Elbeto.Admin.Desktop.Avalonia.Helpers;

namespace Elbeto.Admin.Desktop.Avalonia
{
    public partial class NavigationBarView : UserControl
    {
        /// <summary>
        /// Null only until the constructor selects Home. After that it always holds the one button
        /// with the white background.
        /// </summary>
        private Button? _selectedButton;

        private readonly IBrush _selectedBrush = Brushes.White;
        private readonly IBrush _defaultBrush = Brushes.Transparent;

        public NavigationBarView()
        {
            InitializeComponent();

            // Must come after InitializeComponent, which assigns HomeButton.
            SelectButton(HomeButton);
        }

        //Common Handler For NavigartionBar Click
        private void OnNavButtonClick(object sender, RoutedEventArgs e, Action<MainWindow> navigateAction,bool selectButton = true)
        {
            // Logout passes false, so the highlight stays on the page the user was viewing.
            if (selectButton)
            {
                if (sender is Button button)
                {
                    SelectButton(button);
                }
            }

            // When the root isn't a MainWindow, the highlight still moves but nothing navigates.
            if (TopLevel.GetTopLevel(this) is MainWindow mainWindow)
            {
                navigateAction(mainWindow);
            }
        }

        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            OnNavButtonClick(sender, e, mw => mw.NavigateToDashboard());
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            OnNavButtonClick(sender, e, mw => mw.NavigateToSettings());
        }

        private void UserProfileButton_Click(object sender, RoutedEventArgs e)
        {
            OnNavButtonClick(sender, e, mw => mw.NavigateToUserProfile());
        }

        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            OnNavButtonClick(sender, e, mw => mw.Logout(),false);
        }

        private void SupportButton_Click(object sender, RoutedEventArgs e)
        {
            OnNavButtonClick(sender, e, mw => mw.NavigateToSupport());
        }

        private void SystemConfigButton_Click(object sender, RoutedEventArgs e)
        {
            OnNavButtonClick(sender, e, mw => mw.NavigateToSystemConfiguration());
        }

        //Clears the previously selected button (sets its background to default).
        //Sets the new button as _selectedButton.
        //Applies the selected background to the new button.
        private void SelectButton(Button button)
        {
            // Clicking the already selected button clears it and then sets it again, so it ends up
            // white.
            if (_selectedButton != null)
            {
                _selectedButton.Background = _defaultBrush;
            }

            _selectedButton = button;
            _selectedButton.Background = _selectedBrush;
        }

        public void ApplyZeroClickUI()
        {
            // The flag is read only at call time. Later changes to it have no effect until this is
            // called again.
            if (SharedTimer.isZeroClickEnable)
            {
                LogoutButton.IsVisible = false;
            }
            else
            {
                LogoutButton.IsVisible = true;
            }
        }
    }
}
