using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Avalonia.Logging;

namespace Eltador.RendererHost;

/// <summary>
/// Avalonia sink that forwards messages to our logger factory.
/// </summary>
public class AvaloniaLogger : ILogSink
{
    private const string BindingErrorMessage =
        "An error occurred binding {Property} to {Expression} at {ExpressionErrorPoint}: {Message}";

    /// <summary>
    ///     Regex to find message template variables.
    /// </summary>
    private static readonly Regex MessageVariablePattern = new("{.*?}",
        RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private readonly ConcurrentDictionary<string, ILogger> _areaLoggers = new();

    private readonly ILoggerFactory _loggerFactory;

    public AvaloniaLogger(ILoggerFactory loggerFactory)
    {
        _loggerFactory = loggerFactory;
    }

    /// <summary>
    ///     Determines if the message should be logged.
    /// </summary>
    /// <returns>True if the message should be logged.</returns>
    public bool IsEnabled(LogEventLevel level, string area)
    {
        // Layout messages are never logged, whatever the level.
        return area != Avalonia.Logging.LogArea.Layout && ToEltadorLevel(level) >= _loggerFactory.GlobalLogLevel;
    }

    public void Log(LogEventLevel level, string area, object source, string messageTemplate)
    {
        Log(level, area, source, messageTemplate, []);
    }

    public void Log(LogEventLevel level, string area, object source, string messageTemplate,
        params object[] propertyValues)
    {
        if (IsNullRefSpam(messageTemplate, propertyValues))
        {
            return;
        }

        var message = FormatLogMessage(source, messageTemplate, propertyValues);
        var logger = GetLogger(area);
        logger.Log(ToEltadorLevel(level), message);
    }

    /// <summary>
    /// Index 3 is the {Message} value, the fourth placeholder in BindingErrorMessage; only that
    /// binding error with exactly "Value is null." is dropped.
    /// </summary>
    public static bool IsNullRefSpam(string messageTemplate, object[] propertyValues)
    {
        //Binding error for :TopLevel null references because we cannot convert message parameters.
        if (messageTemplate == BindingErrorMessage && propertyValues.Length > 3 &&
            propertyValues[3] is string messageContent && messageContent == "Value is null.")
        {
            return true;
        }

        return false;
    }

    public static string FormatLogMessage(object source, string messageTemplate, object[] propertyValues)
    {
        // Replace property template elements with the provided property values.
        var index = 0;
        // Each placeholder takes the next value in order; placeholders beyond the supplied
        // values are left as they are.
        var message = MessageVariablePattern.Replace(messageTemplate,
            m => index < propertyValues.Length ? $"'{propertyValues[index++]}'" : m.Value);

        // Include the name of the source type, if a source is specified.
        if (source != null)
        {
            // The hash code tells apart instances of the same type, e.g. "... (Button #1234)";
            // Invariant keeps the number culture-independent.
            message = FormattableString.Invariant($"{message} ({source.GetType().Name} #{source.GetHashCode()})");
        }

        return message;
    }

    private ILogger GetLogger(string area)
    {
        // One logger per area, named like "Avalonia Binding", is created once and reused; under a
        // race the factory may run twice, but only one logger is kept.
        return _areaLoggers.GetOrAdd(area, _ => _loggerFactory.CreateLogger("Avalonia " + area));
    }

    private static LogLevel ToEltadorLevel(LogEventLevel avaloniaLevel)
    {
        // The cast relies on both level enums sharing the same numeric values.
        return (LogLevel)(int)avaloniaLevel;
    }
}
