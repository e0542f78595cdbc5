/*
 * Marks the services that talk to the server, so the registrations can check that they never
 * depend on a local database service.
 */
namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService;

public interface IApiService
{
}
