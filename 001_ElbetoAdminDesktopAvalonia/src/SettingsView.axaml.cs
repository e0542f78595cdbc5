/*
 * Binds the settings screen to a SettingsViewModel, loads the tracker settings when built, and
 * re-syncs them when the sync button is clicked. The update banner reads its flag from
 * SharedTimer, and the view raises PropertyChanged when SharedTimer reports an update so the XAML
 * visibility bindings refresh.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Threading;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Desktop.Avalonia;

public partial class SettingsView : UserControl, INotifyPropertyChanged
{
    private readonly SettingsViewModel _SettingsViewModel;

    #region Notification Properties

    /// <summary>
    /// There is no backing field, so bindings only re-read this value when Notify raises a change
    /// for its name.
    /// </summary>
    public bool IsUpdateAvailable => SharedTimer.IsUpdateAvailable;

    #endregion

    #region Event Handlers

    public event PropertyChangedEventHandler? PropertyChanged;

    #endregion

    #region Public And Private Methods

    private void Notify(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #region Constructors

    public SettingsView()
    {
        InitializeComponent(true);
    }

    public SettingsView(SettingsViewModel settingsViewModel)
        : this()
    {
        _SettingsViewModel = settingsViewModel;
        DataContext = _SettingsViewModel;
        _SettingsViewModel.GetTrackerSettings();

        Action onUpdateDetected = () =>
        {
            // Post queues the notification on the UI thread, so bindings update there whichever
            // thread raised UpdateDetected.
            Dispatcher.UIThread.Post(() => Notify(nameof(IsUpdateAvailable)));
        };
        // Only the shown view listens, so a view dropped at logout is released; coming back
        // re-reads the flag an update may have set meanwhile.
        AttachedToVisualTree += (_, _) => { SharedTimer.UpdateDetected += onUpdateDetected; onUpdateDetected(); };
        DetachedFromVisualTree += (_, _) => SharedTimer.UpdateDetected -= onUpdateDetected;
    }

    private async void Sync_Settings_Click(object sender, RoutedEventArgs e)
    {
        await _SettingsViewModel.SyncTrackerSettings();
    }
    #endregion

    private void OnUpdateClick(object? sender, PointerPressedEventArgs e)
    {
        // UseShellExecute lets the operating system open the address with its default handler
        // instead of trying to run it as an executable; with no handler the click does nothing,
        // as the footer's links do.
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://updates.example/teams/download/",
                UseShellExecute = true
            });
        }
        catch (Exception)
        {
        }
    }

}
