/*
 * Server pushes: the web admin's part of the stand-in sends a SignalR message, and the program's own
 * client acts on it only when the message names the signed-in user.
 */
using Microsoft.Extensions.DependencyInjection;
using Elbeto.Admin.Desktop.Avalonia;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Tests;

[Collection("app")]
public class PushTests
{
    private readonly AppFixture _app = AppFixture.Instance;

    private static T Get<T>() => Program.Services.GetRequiredService<T>();

    /// <summary>
    /// Sends a push, then lets the UI thread run what its handler queues there until the condition
    /// holds or the time is up. Both happen inside one dispatched call, because the headless UI
    /// thread runs queued work only inside such a call.
    /// </summary>
    private bool Push(string method, string arguments, Func<bool> condition, int milliseconds = 10000) =>
        _app.OnUi(async () =>
        {
            _app.Admin("/admin/push/" + method, arguments);
            for (int waited = 0; waited < milliseconds; waited += 100)
            {
                await Task.Delay(100);
                if (condition()) return true;
            }
            return false;
        });

    [Fact]
    public async Task A_project_list_push_reloads_the_projects_for_this_user_only()
    {
        // As the main window does: start the client, then validate the session, which stores the user's id.
        await Get<ISignalRClient>().Start();
        await Get<MainWindowViewModel>().ValidateUserAsync();
        var dashboard = Get<DashboardViewModel>();
        Get<IProjectRepository>().Truncate();
        _app.OnUi(() => dashboard.Projects.Clear());

        Assert.False(Push("ProjectListSyncRequestFromWeb", "[[201]]", () => Get<IProjectRepository>().GetAllProjects().Count > 0, 2000));
        Assert.True(Push("ProjectListSyncRequestFromWeb", "[[101]]", () => dashboard.Projects.Any(p => p.Name == "Website relaunch")));
    }
}
