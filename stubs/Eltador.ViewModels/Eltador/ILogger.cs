// Stand-in for the maker's logging library: a named logger.
namespace Eltador;

public interface ILogger
{
    IDisposable BeginScope(string textBegin, string textEnd);

    bool IsEnabled(LogLevel level);

    void Log(LogLevel level, string text);
}
