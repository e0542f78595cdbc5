/*
 * Exposes an NLog Logger and an audit file path; for audit writes, the compiler fills in the
 * calling member and its source line.
 */
using NLog;
using System;
using System.Runtime.CompilerServices;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers;

public interface ILoggerService : IOptionalService
{
    public Logger Logger { get; }

    string AuditLogFilePath { get; }

    void LogToDesktopAuditFile(string message,
        Exception? ex = null,
        [CallerMemberName] string callerName = "",
        [CallerLineNumber] int lineNumber = 0);
}
