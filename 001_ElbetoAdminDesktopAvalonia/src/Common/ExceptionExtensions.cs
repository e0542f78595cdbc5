/*
 * Writes an exception with a caller's message to the audit and exception logs.
 */
using Elbeto.Admin.Base.Services;

namespace Elbeto.Admin.Desktop.Avalonia.Common;

public static class ExceptionExtensions
{
    public static Task LogErrorAsync(this Exception exception, string message)
    {
        return Task.Run(() =>
        {
            LoggerService.LogToDesktopAuditFile(message, exception);
            ExceptionLoggerService.LogToDesktopAuditFile(message, exception);
        });
    }
}
