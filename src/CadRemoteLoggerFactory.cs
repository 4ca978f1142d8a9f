/*
 * Wraps a native logger factory so each logger it creates passes scopes, enabled checks and
 * messages to a native logger of the same name, changing only the level of each message. The
 * global level is read from the native factory.
 */
using System;
using Eltador.Cad.Remote;
using Eltador.Common;

namespace Eltador.RendererHost;

public class CadRemoteLoggerFactory : ILoggerFactory
{
    private readonly ILoggerFactory _nativeFactory;

    public LogLevel GlobalLogLevel
    {
        get => _nativeFactory.GlobalLogLevel;
        // Setting always throws, so the level can only be changed on the native factory.
        set => throw new NotSupportedException();
    }

    public CadRemoteLoggerFactory(ILoggerFactory nativeFactory)
    {
        _nativeFactory = nativeFactory;
    }

    public ILogger CreateLogger(string name)
    {
        return new CadRemoteLogger(_nativeFactory.CreateLogger(name));
    }

    private class CadRemoteLogger : ILogger
    {
        private readonly ILogger _nativeLogger;

        public CadRemoteLogger(ILogger nativeLogger)
        {
            _nativeLogger = nativeLogger;
        }

        public IDisposable BeginScope(string textBegin, string textEnd)
        {
            return _nativeLogger.BeginScope(textBegin, textEnd);
        }

        public bool IsEnabled(LogLevel level)
        {
            // Tests the caller's level as given, before Log remaps it.
            return _nativeLogger.IsEnabled(level);
        }

        public void Log(LogLevel level, string text)
        {
            // Info and Debug both end up as Debug, and every other level ends up as Info.
            if (level == LogLevel.Info)
                level = LogLevel.Debug;
            if (level != LogLevel.Debug)
                level = LogLevel.Info;

            _nativeLogger.Log(level, text);
        }
    }
}
