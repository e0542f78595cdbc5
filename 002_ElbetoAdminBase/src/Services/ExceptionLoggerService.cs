/*
 * Queues exception log entries from any thread and writes them from one background loop to the
 * daily log file in CommonConsts.LogsDirectory. The static constructor creates the directory and
 * starts the loop on first use of the class. LogToDesktopAuditFile only formats and enqueues, so
 * callers never wait on disk. The loop drains up to 20 entries at a time into a
 * BatchedExceptionFileWriter and reports its own failures through NLog.
 */
using System.Collections.Concurrent;
using System.Text;
using NLog;
using Elbeto.Admin.Base.Helper;

namespace Elbeto.Admin.Base.Services;

public class ExceptionLoggerService
{
    public static readonly Logger logger = LogManager.GetCurrentClassLogger();
    private static readonly string LogsDirectory;

    /// <summary>
    /// Computed once on first use, so every entry carries the version and date of that first call,
    /// shaped like (DEV)1.4.2[yyyyMMdd] in the Dev environment; a missing assembly version shows as
    /// Unknown.
    /// </summary>
    private static readonly Lazy<string> DefaultVersion = new(GetVersionString);

    private static readonly ConcurrentQueue<string> LogQueue = new();
    private static Task LogProcessor;

    static ExceptionLoggerService()
    {
        LogsDirectory = CommonConsts.LogsDirectory;
        Directory.CreateDirectory(LogsDirectory);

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
    /// The compiler fills in the caller name and line unless they are passed; a formatting or
    /// enqueue failure goes to NLog only.
    /// </summary>
    public static void LogToDesktopAuditFile(string message, Exception? ex = null, [System.Runtime.CompilerServices.CallerMemberName] string callerName = "", [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
    {
        try
        {
            string logEntry = FormatLogEntry(message, ex, callerName, lineNumber);
            LogQueue.Enqueue(logEntry);
        }
        catch (Exception e)
        {
            logger.Error("Failed to enqueue exception log: " + e.Message);
        }
    }

    // 🔹 Unified Format for Body only
    private static string FormatLogEntry(string message, Exception? ex, string callerName, int lineNumber)
    {
        var timestamp = DateTime.Now;
        var sb = new StringBuilder(capacity: 500);

        sb.Append(timestamp.ToString("yyyy-MM-dd HH:mm:ss"))
        .Append(" | EXCEPTION | v").Append(DefaultVersion.Value).Append(" | ")
        .Append(callerName).Append("() | Line: ")
        .Append(lineNumber).Append(" | ")
        .Append(message);

        if (ex != null)
        {
            // The exception's full ToString text, stack trace included, follows on its own line.
            sb.Append("\n").Append(ex);
        }
        sb.AppendLine();

        return sb.ToString();
    }

    // 🔹 Background Queue Processor
    private static async Task ProcessLogQueue()
    {
        var batch = new List<string>(20);
        var writer = new BatchedExceptionFileWriter();

        while (true)
        {
            try
            {
                // If a write fails, the batch is not cleared, so the same entries are retried
                // after the one-second pause, with new ones added up to 20.
                while (batch.Count < 20 && LogQueue.TryDequeue(out var line))
                {
                    batch.Add(line);
                }

                if (batch.Count > 0)
                {
                    await writer.WriteBatchAsync(batch);
                    batch.Clear();
                }
                else
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(100));
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception log processor crashed");
                await Task.Delay(TimeSpan.FromSeconds(1));
            }
        }
    }
}
