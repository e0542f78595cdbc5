/*
 * Initialize binds a content host; after that, views are navigated to by type, optionally with a
 * view model, and ClearCache is available.
 */
using Avalonia.Controls;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.Navigation;

public interface INavigationService : IOptionalService
{
    void Initialize(ContentControl contentHost);
    void Navigate<TView>() where TView : Control;
    void Navigate<TView>(object viewModel) where TView : Control;
    void ClearCache();
}
