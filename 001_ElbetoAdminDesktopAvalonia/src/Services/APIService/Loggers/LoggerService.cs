/*
 * Wraps an NLog logger and forwards audit messages to the shared base logger.
 */
using NLog;
using System.Runtime.CompilerServices;

namespace Elbeto.Admin.Desktop.Avalonia.Services.APIService.Loggers
{

    public class LoggerService : ILoggerService, IOptionalService
    {
        public Logger Logger { get; }

        public string AuditLogFilePath { get; }

        public LoggerService()
        {

            Logger = LogManager.GetCurrentClassLogger();

        }

        /// <summary>
        /// Logs a message to the desktop audit file
        /// </summary>
        public void LogToDesktopAuditFile(string message, Exception? ex = null, [CallerMemberName] string callerName = "", [CallerLineNumber] int lineNumber = 0)
        {
            Base.Services.LoggerService.LogToDesktopAuditFile(message, ex, callerName, lineNumber);
        }

    }
}
