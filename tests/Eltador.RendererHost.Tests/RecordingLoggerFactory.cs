/*
 * Hands out loggers that all append to this factory's one list, each line tagged with its logger's
 * name. Contains can then search for a name and text pair across every logger. Both appending and
 * searching lock the list, since loggers can be used from other threads.
 */
namespace Eltador.RendererHost.Tests;

/// <summary>
/// Logger factory whose loggers all write into one list, with the logger's name.
/// </summary>
internal sealed class RecordingLoggerFactory : ILoggerFactory
{
    public List<(string Name, LogLevel Level, string Text)> Lines { get; } = [];

    public LogLevel GlobalLogLevel { get; set; } = LogLevel.Verbose;

    public ILogger CreateLogger(string name) => new Logger(this, name);

    public bool Contains(string name, string text)
    {
        lock (Lines)
        {
            return Lines.Any(l => l.Name == name && l.Text.Contains(text));
        }
    }

    private sealed class Logger(RecordingLoggerFactory owner, string name) : ILogger
    {
        public IDisposable BeginScope(string textBegin, string textEnd) => new MemoryStream();

        /// <summary>
        /// Only IsEnabled applies GlobalLogLevel; Log records every level it is given.
        /// </summary>
        public bool IsEnabled(LogLevel level) => level >= owner.GlobalLogLevel;

        public void Log(LogLevel level, string text)
        {
            lock (owner.Lines)
            {
                owner.Lines.Add((name, level, text));
            }
        }
    }
}
