/*
 * Builds the application's service layer on an IServiceCollection, registering every entry as a
 * singleton so all consumers share one instance per container. Two entries use factories: the
 * SQLite service receives the database path, and the offline uploader receives a screenshots
 * folder under local application data. A factory runs when its service is first resolved, not
 * during registration. ValidateServiceDependencies is called midway, so when it runs the
 * collection holds only the registrations above it.
 */
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Elbeto.Admin.Base.Helper;
using Elbeto.Admin.Base.Services;
using Elbeto.Admin.Desktop.Avalonia.Common;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using Elbeto.Admin.Desktop.Avalonia.Repository;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Apps;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Authentication;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.InstalledApps;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Navigation;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.NewsAlert;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Projects;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Settings;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.TrackerLog;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.UserProfile;
using Environment = System.Environment;
using LoggerService = Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers.LoggerService;

namespace Elbeto.Admin.Desktop.Avalonia.Services.DependencyInjection
{
    /// <summary>
    /// Extension methods for registering application services with dependency injection.
    /// Modular approach for easy testing and maintenance.
    /// </summary>
    public static class ServicesRegistration
    {
        /// <summary>
        /// Registers services layer into the DI container with proper lifetime management.
        /// </summary>
        /// <param name="services">The service collection to extend.</param>
        /// <returns>The updated service collection for chaining.</returns>
        public static IServiceCollection AddAppServices(this IServiceCollection services)
        {
            // Database and API connections
            services.AddSingleton<ISQLiteService>(_ =>new SQLiteService(DesktopTrackerVariable.DbPath));
            services.AddSingleton<IAuthService, AuthService>();
            services.AddSingleton<ILoggerService, LoggerService>();
            // Registered under its own class rather than an interface, so consumers must request
            // APIRequestHelper directly.
            services.AddSingleton<APIRequestHelper>();


            // Business services
            services.AddSingleton<IProjectService, ProjectService>();
            services.AddSingleton<INavigationService, NavigationService>();
            services.AddSingleton<ISettingService, SettingService>();

            // Path.Combine joins the local application data folder, the tracker's parent folder
            // and the screenshot folder name with the platform separator. The path is computed
            // once, when the helper is first resolved.
            services.AddSingleton<OfflineUploaderHelper>(sp =>
               new OfflineUploaderHelper(
               Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DesktopTrackerVariable.ElbetoDesktopTrackerFolderParent, DesktopTrackerVariable.ScreenShotFolderName)));
            services.AddSingleton<ITrackerLogService, TrackerLogService>();
            services.AddSingleton<IAppService, AppService>();
            // Its position matters: the user profile, configuration, installed apps, news alert,
            // SignalR and tracker log data registrations below are not yet in the collection when
            // this call runs.
            services.ValidateServiceDependencies<IApiService, IDbOnlyService>();
            services.AddSingleton<IUserProfileService, UserProfileService>();

            // This entry and TrackerlogDataOperation are registered by concrete type only, so they
            // cannot be resolved through an interface.
            services.AddSingleton<SystemConfigurationService>();
            services.AddSingleton<IInstalledAppsService, InstalledAppsService>();
            services.AddSingleton<INewsAlertService, NewsAlertService>();
            services.AddSingleton<ISignalRClient, SignalRClient>();
            services.AddSingleton<TrackerlogDataOperation>();

            // The same collection is returned so registration calls can be chained.
            return services;
        }
    }
}
