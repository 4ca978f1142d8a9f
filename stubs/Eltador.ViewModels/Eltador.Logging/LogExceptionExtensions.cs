// Stand-in for the maker's logging library: logging an exception at a level, without a message.
namespace Eltador.Logging;

public static class LogExceptionExtensions
{
    public static void LogException(this ILogger logger, Exception exception, LogLevel level) =>
        logger.LogException(exception, null, level);
}
