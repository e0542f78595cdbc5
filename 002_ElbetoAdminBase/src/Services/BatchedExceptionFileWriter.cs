/*
 * Appends batches of exception log text to a file named after today's date in the logs directory,
 * reopening it when the day changes.
 */
using System.Text;
using NLog;
using Elbeto.Admin.Base.Helper;


namespace Elbeto.Admin.Base.Services;

public class BatchedExceptionFileWriter : IDisposable
{
    private StreamWriter? _writer;
    private DateTime _currentDate;
    private readonly string _logsDirectory = CommonConsts.LogsDirectory;

    /// <summary>
    /// Each batch is joined into one write and flushed at once, so entries reach the file per
    /// batch.
    /// </summary>
    public async Task WriteBatchAsync(List<string> batch)
    {
        RotateFileIfNeeded();
        await _writer!.WriteAsync(string.Concat(batch));
        await _writer.FlushAsync();
    }

    private void RotateFileIfNeeded()
    {
        var today = DateTime.Today;
        // _currentDate starts at its default value and _writer at null, so the first call always
        // opens a file.
        if (_currentDate.Date != today || _writer == null)
        {
            _currentDate = today;
            var fileName = $"{today:yyyy-MM-dd}.txt";
            var path = Path.Combine(_logsDirectory, fileName);

            // Re-open file for next day
            _writer?.Dispose();
            _writer = new StreamWriter(path, append: true, Encoding.UTF8, bufferSize: 8192);
        }
    }

    public void Dispose()
    {
        _writer?.Dispose();
    }
}
