/*
 * Declares a SignalR client contract whose only operation is an awaitable Start.
 */
using System.IO.Pipelines;
using System.Threading.Tasks;
using Elbeto.Admin.Desktop.Avalonia.Services.APIService;

namespace Elbeto.Admin.Desktop.Avalonia.Common;

public interface ISignalRClient : IOptionalService
{
    Task Start();
}
