/*
 * Registers the eight repository interfaces as singletons, so each repository is one shared
 * instance for the container's lifetime. It then calls ValidateServiceDependencies and returns the
 * same collection so the call can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using Elbeto.Admin.Desktop.Avalonia.Helpers;
using Elbeto.Admin.Desktop.Avalonia.Repository;
using Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService;

namespace Elbeto.Admin.Desktop.Avalonia.Services.DependencyInjection
{ 
    public static class DBServiceRegistration
    {
        public static IServiceCollection AddDbServices(this IServiceCollection services)
        {
            services.AddSingleton<IDesktopAuthenticationRepository,DesktopAuthenticationRepository>();
            services.AddSingleton<IProjectRepository,ProjectRepository>();
            services.AddSingleton<ISettingRepository,SettingRepository>();
            services.AddSingleton<IUserProfileRepository,UserProfileRepository>();
            services.AddSingleton<ITrackerRepository, TrackerRepository>();
            services.AddSingleton<IAppRepository,AppsRepository>();
            services.AddSingleton<IPermissionRepository,PermissionRepository>();
            services.AddSingleton<IUserAttentivenessRepository, UserAttentivenessRepository>();
            // This runs only after all eight repositories are added. The service-layer
            // registration makes the same call with the two type arguments in the opposite order.
            services.ValidateServiceDependencies<IDbOnlyService,IApiService>();
            return services;
        }
    }
}
