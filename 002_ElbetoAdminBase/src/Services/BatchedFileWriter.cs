/*
 * Appends batches of audit log text to a file named after today's date in
 * CommonConsts.LogsDirectory, opened in append mode and replaced by a new one when the date
 * changes.
 */
using System.Text;
using NLog;
using Elbeto.Admin.Base.Helper;

namespace Elbeto.Admin.Base.Services;


public class BatchedFileWriter : IDisposable
{
    private StreamWriter? _writer;
    private DateTime _currentDate;
    private readonly string _logsDirectory = CommonConsts.LogsDirectory;

    public async Task WriteBatchAsync(List<string> batch)
    {
        RotateFileIfNeeded();
        // Each batch is joined into one write and flushed at once; only the single ProcessLogQueue
        // loop calls this method, so writes never overlap.
        await _writer!.WriteAsync(string.Concat(batch));
        await _writer.FlushAsync();
    }

    private void RotateFileIfNeeded()
    {
        var today = DateTime.Today;
        if (_currentDate.Date != today || _writer == null)
        {
            _currentDate = today;
            var fileName = $"{today:yyyy-MM-dd}.txt";
            var path = Path.Combine(_logsDirectory, fileName);

            // Re-open file for next day; a failed open leaves no writer, so the next batch retries
            _writer?.Dispose();
            _writer = null;
            _writer = new StreamWriter(path, append: true, Encoding.UTF8, bufferSize: 8192);
        }
    }

    public void Dispose()
    {
        _writer?.Dispose();
    }
}
