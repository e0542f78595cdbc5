/*
 * Queues audit log entries from any thread and writes them from one background loop to a daily
 * file through BatchedFileWriter. The static constructor ensures CommonConsts.LogsDirectory exists
 * and starts the loop on first use. Each entry is a line holding the timestamp, INFO or EXCEPTION,
 * the version, the caller and its line, followed by the exception text when one is given. Failures
 * while enqueuing or writing go both to NLog and to ExceptionLoggerService.
 */
using System.Collections.Concurrent;
using System.Text;
using NLog;
using Elbeto.Admin.Base.Helper;

namespace Elbeto.Admin.Base.Services;

/// <summary>
/// Logger single class
/// To handle log entries with version tracking and file rotation.
/// </summary>
public class LoggerService
{
    public static readonly Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Built once on first use from the assembly version cut to three parts plus that day's date,
    /// with a (DEV) prefix in the Dev environment, shaped like 1.4.2[yyyyMMdd].
    /// </summary>
    private static readonly Lazy<string> DefaultVersion = new(GetVersionString);

    private static readonly ConcurrentQueue<string> LogQueue = new();
    private static Task LogProcessor;

    static LoggerService()
    {
        Directory.CreateDirectory(CommonConsts.LogsDirectory);
        LogProcessor = Task.Run(ProcessLogQueue);
    }

    private static string GetVersionString()
    {
        var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "Unknown";
        var datePart = DateTime.Now.ToString("yyyyMMdd");

        string devLabel = ApiUrlHelper.EnvironmentType.Equals("Dev", StringComparison.OrdinalIgnoreCase) ? "(DEV)" : "";
          
        return $"{devLabel}{version}[{datePart}]";
    }

    /// <summary>
    /// Returns as soon as the entry is queued; the entry reaches the file only when ProcessLogQueue
    /// next drains the queue.
    /// </summary>
    public static void LogToDesktopAuditFile(string message, Exception? ex = null, [System.Runtime.CompilerServices.CallerMemberName] string callerName = "", [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
    {
        try
        {
            string logEntry = FormatLogEntry(message, ex, callerName, lineNumber);
            LogQueue.Enqueue(logEntry); // non-blocking
        }
        catch (Exception e)
        {
            logger.Error("Failed to enqueue audit log: " + e.Message);
            ExceptionLoggerService.LogToDesktopAuditFile("Failed to enqueue audit log: " + e.Message, e, callerName: $"{nameof(LoggerService)}.{nameof(LogToDesktopAuditFile)}");
        }
    }

    private static string FormatLogEntry(string message, Exception? ex, string callerName, int lineNumber)
    {
        var timestamp = DateTime.Now;
        // The entry type depends only on whether an exception is passed.
        var type = ex == null ? "INFO" : "EXCEPTION";

        var sb = new StringBuilder(capacity: 300);

        sb.Append(timestamp.ToString("yyyy-MM-dd HH:mm:ss"))
          .Append(" | ").Append(type)
          .Append(" | v").Append(DefaultVersion.Value)
          .Append(" | ").Append(callerName)
          .Append("() | Line: ").Append(lineNumber)
          .Append(" | ").Append(message);

        if (ex != null)
        {
            sb.Append("\n").Append(ex);
        }

        sb.AppendLine();
        return sb.ToString();
    }

    // Background continuous processor
    private static async Task ProcessLogQueue()
    {
        var batch = new List<string>(20);
        var writer = new BatchedFileWriter();

        while (true)
        {
            try
            {
                // Each write takes at most 20 entries; a backlog is drained over several passes
                // with no pause, since the 100 ms delay happens only when the queue is empty.
                while (batch.Count < 20 && LogQueue.TryDequeue(out var line))
                {
                    batch.Add(line);
                }

                if (batch.Count > 0)
                {
                    await writer.WriteBatchAsync(batch);
                    batch.Clear();  // Clear for next batch
                }
                else
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(100)); // avoid busy waiting
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Log processor crashed");
                ExceptionLoggerService.LogToDesktopAuditFile("Log processor crashed: " + ex.Message, ex, callerName: $"{nameof(LoggerService)}.{nameof(ProcessLogQueue)}");
                // After a failure the unwritten batch is kept and retried once this pause ends.
                await Task.Delay(TimeSpan.FromSeconds(1));
            }
        }
    }
}
