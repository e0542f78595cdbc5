using Microsoft.Extensions.DependencyInjection;

namespace Elbeto.Admin.Desktop.Avalonia.Services.DependencyInjection
{
    /// <summary>
    /// Extension methods for registering application Windows (Views) with dependency injection.
    /// Provides clean separation of window registration from other service registration logic.
    /// </summary>
    public static class WindowsRegistration
    {
        /// <summary>
        /// Registers all application Windows (Views) into the DI container.
        /// Windows are registered as transient - new instance per resolution.
        /// </summary>
        /// <param name="services">The service collection to extend.</param>
        /// <returns>The updated service collection for chaining.</returns>
        public static IServiceCollection AddAppWindows(this IServiceCollection services)
        {
            // Windows registered as transient to ensure fresh instances per navigation context
            services.AddTransient<NavigationBarView>();
            services.AddTransient<LoginView>();
            services.AddTransient<MainWindow>();
            services.AddTransient<DashboardView>();
            services.AddTransient<SettingsView >();
            services.AddTransient<UserProfileView>();
            services.AddTransient<SupportView>();
            services.AddTransient<SystemConfigurationView>();
            return services;
        }
    }
}
