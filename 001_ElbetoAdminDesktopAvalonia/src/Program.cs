/*
 * The agent's entry point. The shared startup (single-instance lock, host, session, settings,
 * offline uploader) runs first; a second instance stops there. Then the update check starts and
 * the Avalonia application opens its main window from the host's services.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Elbeto.Admin.Base;
using Elbeto.Admin.Base.Enums;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Desktop.Avalonia.BackgroundServices;
using Elbeto.Admin.Desktop.Avalonia.Services.DependencyInjection;
using Elbeto.Admin.Desktop.Avalonia.Services.UpdateService;

namespace Elbeto.Admin.Desktop.Avalonia;

public class Program : ProgramBootstrapper
{
    private static FileStream? _instanceLock;
    private bool _isFirstInstance;

    [STAThread]
    public static void Main(string[] args)
    {
        var program = new Program();
        program.RunAsync(args).GetAwaiter().GetResult();
        if (!program._isFirstInstance)
        {
            Console.WriteLine("Application already running.");
            return;
        }
        // Ctrl+C and SIGTERM stop the host through its console lifetime; they end the window too.
        Services.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping.Register(() =>
            Dispatcher.UIThread.Post(() => (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown()));
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UsePlatformDetect().LogToTrace();

    /// <summary>An exclusive lock on a file in the agent's folder, held for the process's life.</summary>
    protected override bool TryAcquireSingleInstanceLock()
    {
        try
        {
            Directory.CreateDirectory(CommonConsts.BaseDirectory);
            _instanceLock = new FileStream(Path.Combine(CommonConsts.BaseDirectory, "instance.lock"),
                FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            return _isFirstInstance = true;
        }
        catch (IOException)
        {
            return false;
        }
    }

    protected override string GetEnvironmentLabel() => TrackerEnvironment.Avalonia.ToString();

    protected override void ConfigureServices(IServiceCollection services)
    {
        InternetCheckerHelper.ConnectivityCheckUrl = Configuration["AppSettings:InternetCheckUrl"] ?? InternetCheckerHelper.ConnectivityCheckUrl;
        IPHelper.PublicIpUrl = Configuration["AppSettings:PublicIpUrl"] ?? IPHelper.PublicIpUrl;
        ApiUrlHelper.TeamsVersionUpdateInfoUrlTest = Configuration["AppSettings:UpdateFeedUrl"] ?? "";

        services.AddDbServices();
        services.AddAppServices();
        services.AddAppViewModels();
        services.AddAppWindows();
        services.AddTransient<NewsAlertsWindow>();
        services.AddTransient<NewsAlertView>();
        services.AddSingleton<AutoUpdaterService>();

        services.AddHostedService<SendDataToServerBGService>();
        services.AddHostedService<SettingBGService>();
        services.AddHostedService<ProjectBGService>();
        services.AddHostedService<UserProfileBGService>();
        services.AddHostedService<SendInstalledAppsBGService>();
        services.AddHostedService<UserAttentivenessBGService>();
    }

    protected override Task StartCoreServicesAsync()
    {
        Services.GetRequiredService<AutoUpdaterService>().Start();
        return Task.CompletedTask;
    }
}
