// Stand-in for the maker's logging library: the level shortcuts the program calls.
namespace Eltador;

public static class LoggerExtensionMethods
{
    public static void LogDebug(this ILogger logger, string text) => logger.Log(LogLevel.Debug, text);

    public static void LogInformation(this ILogger logger, string text) => logger.Log(LogLevel.Information, text);

    public static void LogWarning(this ILogger logger, string text) => logger.Log(LogLevel.Warning, text);

    public static void LogError(this ILogger logger, string text) => logger.Log(LogLevel.Error, text);

    public static void LogCritical(this ILogger logger, string text) => logger.Log(LogLevel.Critical, text);

    /// <summary>Logs the message (when given) and the exception with its stack trace.</summary>
    public static void LogException(this ILogger logger, Exception exception, string? errorType = null,
        LogLevel level = LogLevel.Error)
    {
        var text = errorType is null ? exception.ToString() : $"{errorType}: {exception}";
        logger.Log(level, text);
    }
}
