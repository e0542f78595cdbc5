/*
 * Keeps a SignalR hub connection that listens for messages the server pushes to particular users.
 * Start builds the connection with automatic reconnect, registers a handler for each hub method
 * name and only then connects. Each handler that acts checks the pushed user-id list against the
 * id from the user profile repository and ignores messages meant for others. News alerts go into
 * the user profile view model on the UI thread, system configuration requests upload the local
 * configuration and then show a confirmation box, project-list requests reload the dashboard's
 * projects from the server, and settings requests are passed to the settings view model.
 * SendMessageToWeb uses the same connection, so Start must have run first.
 */
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Navigation;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Microsoft.AspNetCore.SignalR.Client;
using Elbeto.Admin.Base.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace Elbeto.Admin.Desktop.Avalonia.Common
{
    public class SignalRClient : ISignalRClient, IOptionalService
    {
        HubConnection _connection;
        /// <summary>
        /// Read once when the object is built, so the hub address is fixed for every connection
        /// this instance creates.
        /// </summary>
        private readonly string _apiUrl = ApiUrlHelper.AvaloniaUrls.SignalR.SignalRConnectionAPI;

        private SystemConfigurationViewModel _systemConfigurationViewModel;
        private IUserProfileRepository _userProfileRepository;
        private SettingsViewModel _settingsViewModel;
        private UserProfileViewModel _userProfileViewModel;
        private readonly INavigationService _navigator;
        private readonly DashboardViewModel _dashboardViewModel;

        public SignalRClient(IUserProfileRepository userProfileRepository, SettingsViewModel settingsViewModel, SystemConfigurationViewModel systemConfigurationViewModel, UserProfileViewModel userProfileViewModel, INavigationService navigator, DashboardViewModel dashboardViewModel)
        {
            _dashboardViewModel = dashboardViewModel;
            _settingsViewModel = settingsViewModel;
            _userProfileRepository = userProfileRepository;
            _systemConfigurationViewModel = systemConfigurationViewModel;
            _userProfileViewModel = userProfileViewModel;
            _navigator = navigator;
        }

        /// <summary>
        /// Each call closes the previous connection, so its handlers no longer fire, then builds
        /// and stores a new one. Handlers are registered before StartAsync so that messages
        /// arriving right after the connection opens are already dispatched.
        /// </summary>
        public async Task Start()
        {
            if (_connection != null)
            {
                await _connection.DisposeAsync();
            }
            _connection = new HubConnectionBuilder()

                 .WithUrl(_apiUrl)
                 .WithAutomaticReconnect()
                 .Build();
            // The type arguments must match the order and types of the arguments the server sends
            // under this method name, or the call cannot be bound to this handler.
            _connection.On<int, string, string, List<long>>("NewsAlertMessageFromWeb", (newsAlertId, title, description, lstUserId) =>
            {
                long userId = _userProfileRepository.GetUserId();
                // A linear search of the pushed list. For example, id 42 with the list [7, 42]
                // carries on, and an empty list always returns here.
                if (!lstUserId.Contains(userId))
                {
                    return;
                }

                // When there is no classic desktop lifetime or no main window yet, the alert is
                // dropped rather than queued.
                if (global::Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop || desktop.MainWindow == null)
                {
                    return;
                }

                // Hub callbacks do not run on the UI thread. Post queues the update for the UI
                // thread without waiting, because the profile view model feeds bound controls.
                Dispatcher.UIThread.Post(() =>
                {
                    _userProfileViewModel.AddNewsAlert(newsAlertId, title, description);
                });
            });

            _connection.On<List<long>, bool>("SystemConfigSyncRequestFromWeb", async (userIdList, isManualSync) =>
            {
                long userId = _userProfileRepository.GetUserId();
                if (!userIdList.Contains(userId))
                {
                    return;
                }
                // The upload finishes before any box is shown, so the success message appears only
                // after it returns. An exception here ends the handler before either box is shown.
                await _systemConfigurationViewModel.SendUserSystemConfigurationToServer();

                // Both branches show the same text and differ only in the title.
                if (isManualSync)
                {
                    await Dispatcher.UIThread.InvokeAsync(async () =>
                    {
                        await MessageBoxManager.GetMessageBoxStandard("Manual System Sync", "System configuration synced successfully.", ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Success, null, WindowStartupLocation.CenterScreen).ShowAsync();
                    });
                }
                else
                {
                    await Dispatcher.UIThread.InvokeAsync(async () =>
                    {
                        await MessageBoxManager.GetMessageBoxStandard("Auto System Sync", "System configuration synced successfully.", ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Success, null, WindowStartupLocation.CenterScreen).ShowAsync();
                    });
                }
            });

            _connection.On<List<long>>("ProjectListSyncRequestFromWeb", async (userIdList) =>
            {
                long userId = _userProfileRepository.GetUserId();
                if (!userIdList.Contains(userId))
                {
                    return;
                }
                // The reload refills the dashboard's bound project list, so it runs on the UI thread.
                await Dispatcher.UIThread.InvokeAsync(_dashboardViewModel.LoadProjectsFromServer);
            });

            // The whole list is passed on, so the user check happens inside
            // SyncSettingsFromSignalRAsync. Failures are only written to the console and do not
            // leave the handler.
            _connection.On<List<long>>("SettingSyncRequestFromWeb", async (userIdList) =>
            {
                try
                {
                    await _settingsViewModel.SyncSettingsFromSignalRAsync(userIdList);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Settings sync failed: " + ex.Message);
                }
            });



            _connection.On<string, string>("ReceiveDesktopAuthToken",
                    async (desktopUniqueId, desktopAuthToken) =>
                    {
                    });

            try
            {
                // StartAsync throws if the first connection attempt fails. Automatic reconnect
                // only covers drops after a successful start, so that failure reaches the caller.
                await _connection.StartAsync();
                Console.WriteLine("Connected to SignalR Hub");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Relies on Start having assigned _connection. InvokeAsync completes only when the hub has
        /// finished handling the call.
        /// </summary>
        public async Task SendMessageToWeb(string message)
        {
            await _connection.InvokeAsync("MessageFromWindowApplication", message);
        }
    }
}
