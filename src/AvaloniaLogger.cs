/*
 * Routes Avalonia's log output into the app's own logging. Each Avalonia area gets its own logger,
 * created once and cached. Avalonia levels are mapped onto the app's levels both for the enable
 * check and for writing. Messages are flattened by filling template placeholders with quoted
 * values and appending the source's type and hash code, and binding errors reporting a null value
 * are dropped.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Avalonia.Logging;
using static System.FormattableString;

namespace Eltador.RendererHost
{
    public class AvaloniaLogger : ILogSink
    {
        [SuppressMessage("ReSharper", "StructuredMessageTemplateProblem",
            Justification = "We can't change the message destructuring.")]
        private const string BindingErrorMessage =
            "An error occurred binding {Property} to {Expression} at {ExpressionErrorPoint}: {Message}";

        public AvaloniaLogger(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        public bool IsEnabled(LogEventLevel level, string area)
        {
            // Layout messages are always disabled, whatever the global level.
            if (area == LogArea.Layout)
            {
                return false;
            }

            var eltadorLevel = ToEltadorLevel(level);
            // Only levels at or above the factory's global level pass.
            return eltadorLevel >= _loggerFactory.GlobalLogLevel;
        }

        public void Log(LogEventLevel level, string area, object? source, string messageTemplate)
            => Log(level, area, source, messageTemplate, Array.Empty<object?>());

        public void Log(LogEventLevel level, string area, object? source, string messageTemplate,
            params object?[] propertyValues)
        {
            if (IsNullRefSpam(messageTemplate, propertyValues))
            {
                return;
            }

            var message = FormatLogMessage(source, messageTemplate, propertyValues);
            var eltadorLevel = ToEltadorLevel(level);
            var logger = GetLogger(area);
            logger.Log(eltadorLevel, message);
        }

        /// <summary>
        /// Index 3 is the {Message} slot of the binding template, so this drops binding errors
        /// whose message is exactly "Value is null."; shorter arrays or other templates pass.
        /// </summary>
        public static bool IsNullRefSpam(string? messageTemplate, object?[] propertyValues) =>
            messageTemplate == BindingErrorMessage
            && propertyValues.Length > 3
            && propertyValues[3] is "Value is null.";

        public static string FormatLogMessage(object? source, string? messageTemplate, object?[] propertyValues)
        {
            var index = 0;
            // Placeholders are replaced left to right with values in array order, ignoring their
            // names; surplus placeholders get null, which prints as empty quotes. Example: "Set
            // {A} to {B}" with the single value 5 becomes "Set '5' to ''".
            var formattedMessage = MessageVariablePattern.Replace(messageTemplate!,
                _ =>
                {
                    var value = index >= propertyValues.Length ? null : propertyValues[index++];
                    return $"'{value}'";
                });

            if (source != null)
            {
                var sourceType = source.GetType().Name;
                var sourceHash = source.GetHashCode();
                formattedMessage =
                    Invariant($"{formattedMessage} ({sourceType} #{sourceHash})");
            }

            return formattedMessage;
        }
        
        /// <summary>
        /// Under contention GetOrAdd may call the factory more than once, but only one logger per
        /// area is stored.
        /// </summary>
        private ILogger GetLogger(string area) =>
            _areaLoggers.GetOrAdd(area, _ => _loggerFactory.CreateLogger($"Avalonia {area}"));

        private static LogLevel ToEltadorLevel(LogEventLevel avaloniaLevel) => avaloniaLevel switch
        {
            LogEventLevel.Verbose => LogLevel.Diagnostic,
            LogEventLevel.Debug => LogLevel.Debug,
            LogEventLevel.Information => LogLevel.Info,
            LogEventLevel.Warning => LogLevel.Warning,
            LogEventLevel.Error => LogLevel.Error,
            LogEventLevel.Fatal => LogLevel.Fatal,
            _ => LogLevel.Debug
        };

        private readonly ILoggerFactory _loggerFactory;
        private readonly ConcurrentDictionary<string, ILogger> _areaLoggers = new();

        private static readonly Regex MessageVariablePattern =
            new("{.*?}", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);
    }
}
