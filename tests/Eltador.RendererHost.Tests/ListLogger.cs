namespace Eltador.RendererHost.Tests;

/// <summary>
/// Logger that keeps every line it is given.
/// </summary>
internal sealed class ListLogger : ILogger
{
    public List<(LogLevel Level, string Text)> Lines { get; } = [];

    public IDisposable BeginScope(string textBegin, string textEnd) => new MemoryStream();

    public bool IsEnabled(LogLevel level) => true;

    public void Log(LogLevel level, string text)
    {
        lock (Lines)
        {
            Lines.Add((level, text));
        }
    }
}
