// Stand-in for the maker's logging library: a logger that writes nothing.
namespace Eltador;

public class EmptyLogger : ILogger
{
    public IDisposable BeginScope(string textBegin, string textEnd) => new Scope();

    public bool IsEnabled(LogLevel level) => false;

    public void Log(LogLevel level, string text)
    {
    }

    private sealed class Scope : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
