/*
 * Keeps the layers apart: a registered service of one marker type must not take a service of the
 * other marker type in its constructor.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Elbeto.Admin.Desktop.Avalonia.Helpers;

public static class ServiceDependencyValidator
{
    /// <summary>Throws when an implementation of TService has a constructor parameter of type TForbidden.</summary>
    public static IServiceCollection ValidateServiceDependencies<TService, TForbidden>(this IServiceCollection services)
    {
        foreach (var implementation in services.Select(d => d.ImplementationType).OfType<Type>()
                     .Where(t => typeof(TService).IsAssignableFrom(t)))
        {
            var forbidden = implementation.GetConstructors()
                .SelectMany(c => c.GetParameters())
                .FirstOrDefault(p => typeof(TForbidden).IsAssignableFrom(p.ParameterType));
            if (forbidden != null)
                throw new InvalidOperationException(
                    $"{implementation.Name} ({typeof(TService).Name}) must not depend on {forbidden.ParameterType.Name} ({typeof(TForbidden).Name}).");
        }
        return services;
    }
}
