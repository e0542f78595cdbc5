/*
 * Swaps views inside one host ContentControl, creating each view type through dependency injection
 * the first time it is shown and reusing that instance afterwards. Initialize must receive the
 * host before any Navigate call. ClearCache drops all cached views and empties the host, so the
 * next navigation builds fresh instances.
 */
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Concurrent;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.Navigation
{
    public class NavigationService : INavigationService, IOptionalService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ILoggerService _logger;
        private ContentControl? _contentHost;

        // 🔥 Cache views (singleton per session if needed)
        private readonly ConcurrentDictionary<Type, Control> _viewCache = new();

        public NavigationService(IServiceProvider serviceProvider, ILoggerService logger)
        {
            _serviceProvider = serviceProvider;
            _logger = logger;
        }

        public void Initialize(ContentControl contentHost)
        {
            _contentHost = contentHost;
        }

        public void Navigate<TView>() where TView : Control
        {
            if (_contentHost == null)
                throw new InvalidOperationException("NavigationService not initialized.");

            var viewType = typeof(TView);

            // GetOrAdd may run this factory more than once under concurrent calls, but only one
            // resulting control is stored and returned.
            var view = _viewCache.GetOrAdd(viewType, type =>
            {
                _logger.Logger.Info($"Creating view (once): {type.Name}");
                return _serviceProvider.GetRequiredService<TView>();
            });

            _logger.Logger.Info($"Navigating to view: {viewType.Name}");
            _contentHost.Content = view;
        }

        public void Navigate<TView>(object viewModel) where TView : Control
        {
            if (_contentHost == null)
                throw new InvalidOperationException("NavigationService not initialized.");

            var viewType = typeof(TView);

            var view = _viewCache.GetOrAdd(viewType, type =>
            {
                _logger.Logger.Info($"Creating view (once): {type.Name}");
                return _serviceProvider.GetRequiredService<TView>();
            });

            _logger.Logger.Info($"Navigating to view: {viewType.Name}");
            // The cached view is shared, so setting DataContext here replaces whatever view model
            // an earlier navigation gave it.
            view.DataContext = viewModel;
            _contentHost.Content = view;
        }

        // 🔥 Clear everything
        public void ClearCache()
        {
            _viewCache.Clear();
            // Relies on Initialize having run, since the host is not checked for null here.
            _contentHost!.Content = null;
        }
    }
}
