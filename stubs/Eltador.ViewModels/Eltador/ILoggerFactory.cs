// Stand-in for the maker's logging library: creates named loggers under one global level.
namespace Eltador;

public interface ILoggerFactory
{
    LogLevel GlobalLogLevel { get; set; }

    ILogger CreateLogger(string name);
}
