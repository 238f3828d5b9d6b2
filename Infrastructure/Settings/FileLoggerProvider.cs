using System.IO;
using Microsoft.Extensions.Logging;

namespace MeldeTro.Infrastructure.Settings;

/// <summary>
/// Writes log entries to %LOCALAPPDATA%\Designer3D\logs\designer3d-yyyyMMdd.log, beside the crash logs.
/// </summary>
public sealed class FileLoggerProvider : ILoggerProvider
{
    private readonly object _writeLock = new();
    private readonly string _logPath;

    public FileLoggerProvider()
    {
        var logDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Designer3D", "logs");
        Directory.CreateDirectory(logDirectory);
        // The date is fixed when the provider is built, so a session that runs past midnight keeps
        // writing to the first day's file.
        _logPath = Path.Combine(logDirectory, $"designer3d-{DateTime.Now:yyyyMMdd}.log");
    }

    public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

    public void Dispose()
    {
    }

    private void Write(string line)
    {
        // Serializes appends from every logger of this provider within this process only; other
        // processes are not coordinated.
        lock (_writeLock)
        {
            File.AppendAllText(_logPath, line + Environment.NewLine);
        }
    }

    private sealed class FileLogger(FileLoggerProvider provider, string categoryName) : ILogger
    {
        /// <summary>
        /// Scopes are ignored and never appear in the log.
        /// </summary>
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{logLevel}] {categoryName}: {formatter(state, exception)}";
            // The exception, including the stack trace from ToString, goes on the lines after the
            // message.
            provider.Write(exception is null ? line : line + Environment.NewLine + exception);
        }
    }
}
