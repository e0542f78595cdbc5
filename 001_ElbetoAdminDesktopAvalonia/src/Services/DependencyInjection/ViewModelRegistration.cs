using Microsoft.Extensions.DependencyInjection;
using Elbeto.Admin.Desktop.Avalonia.ViewModels;

namespace Elbeto.Admin.Desktop.Avalonia.Services.DependencyInjection
{
    /// <summary>
    /// Extension methods for registering application ViewModels with dependency injection.
    /// Centralizes ViewModel registration for better maintainability and testing.
    /// </summary>
    public static class ViewModelRegistration
    {
        /// <summary>
        /// Registers all ViewModel instances into the DI container.
        /// </summary>
        /// <param name="services">The service collection to extend.</param>
        /// <returns>The updated service collection for chaining.</returns>
        public static IServiceCollection AddAppViewModels(this IServiceCollection services)
        {
            services.AddTransient<LoginViewModel>();
            services.AddTransient<MainWindowViewModel>();
            services.AddSingleton<DashboardViewModel>();
            services.AddSingleton<SettingsViewModel>();
            services.AddSingleton<AppsViewModel>();
            services.AddSingleton<SystemConfigurationViewModel>();
            services.AddSingleton<UserProfileViewModel>();
            services.AddSingleton<UserAttentivenessViewModel>();

            return services;
        }
    }
}
