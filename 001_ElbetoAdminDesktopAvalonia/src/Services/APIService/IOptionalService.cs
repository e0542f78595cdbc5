/*
 * Marks the services that neither the server layer nor the database layer owns, such as logging,
 * navigation and the SignalR client.
 */
namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService;

public interface IOptionalService
{
}
