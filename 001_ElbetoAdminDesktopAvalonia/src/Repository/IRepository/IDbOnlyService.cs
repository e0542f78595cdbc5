/*
 * Marks the services that only work on the local SQLite database.
 */
namespace Elbeto.Admin.Desktop.Avalonia.Repository.IRepository;

public interface IDbOnlyService
{
}
