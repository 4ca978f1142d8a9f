/*
 * Wraps another logger factory so each logger it creates forwards to one from that factory,
 * lowering message severity before forwarding. The global level is read from the wrapped factory,
 * and setting it through this one throws.
 */
namespace Eltador.RendererHost;

public class CadRemoteLoggerFactory(ILoggerFactory nativeFactory) : ILoggerFactory
{
    private readonly ILoggerFactory _nativeFactory = nativeFactory;

    public LogLevel GlobalLogLevel
    {
        get => _nativeFactory.GlobalLogLevel;
        set => throw new NotSupportedException();
    }

    public ILogger CreateLogger(string name)
    {
        return new CadRemoteLogger(_nativeFactory.CreateLogger(name));
    }

    private class CadRemoteLogger(ILogger nativeLogger) : ILogger
    {
        private readonly ILogger _nativeLogger = nativeLogger;
        public IDisposable BeginScope(string textBegin, string textEnd)
        {
            return _nativeLogger.BeginScope(textBegin, textEnd);
        }

        public bool IsEnabled(LogLevel level)
        {
            return _nativeLogger.IsEnabled(level);
        }

        public void Log(LogLevel level, string text)
        {
            // do not allow fatal messages to cause the cad plugin to close
            if (level == LogLevel.Fatal)
            {
                level = LogLevel.Error;
            }
            else if (level is not LogLevel.Error)
            {
            // Info and Debug both become Debug, and any other level becomes Info; for example, an
            // Info message is logged as Debug.
            level = level is LogLevel.Info or LogLevel.Debug ? LogLevel.Debug : LogLevel.Info;
        }

        _nativeLogger.Log(level, text);
    }
}
}
