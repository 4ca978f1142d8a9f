/*
 * Connects the native renderer API's logging to the host's ILogger, under a "Renderer API"
 * category, and gives out the API instance pointer through IEltadorApiInstanceProvider.
 */
using Eltador.RendererApi;

namespace Eltador.RendererHost;

public class RendererHostEltadorInstance : EltadorInstance, IEltadorApiInstanceProvider
{
    private class RendererLogger : IRendererLogger
    {
        private readonly ILogger _innerLogger;

        public RendererLogger(ILoggerFactory loggerFactory)
        {
            _innerLogger = loggerFactory.CreateLogger("Renderer API");
        }

        /// <summary>
        /// Begin text is logged when the scope opens and end text when it is disposed.
        /// </summary>
        public IDisposable BeginScope(string textBegin, string textEnd)
        {
            _innerLogger.LogInformation(textBegin);

            return new LogScope(this, textEnd);
        }

        public void Log(RendererLogLevel level, string text)
        {
            // Levels other than Info, Warning and Error are dropped.
            switch (level)
            {
                case RendererLogLevel.Info:
                    _innerLogger.LogInformation(text);
                    break;
                case RendererLogLevel.Warning:
                    _innerLogger.LogWarning(text);
                    break;
                case RendererLogLevel.Error:
                    _innerLogger.LogError(text);
                    break;
            }
        }

        private class LogScope : IDisposable
        {
            private readonly RendererLogger _owner;
            private string? _textEnd;

            public LogScope(RendererLogger owner, string? textEnd)
            {
                _owner = owner;
                _textEnd = textEnd;
            }

            public void Dispose()
            {
                // Clearing the text after logging means a second Dispose logs nothing.
                if (_textEnd is null)
                    return;

                _owner._innerLogger.LogInformation(_textEnd);
                _textEnd = null;
            }
        }
    }

    IntPtr IEltadorApiInstanceProvider.ApiInstance
    {
        get
        {
            // The pointer is read inside an API scope that ends as soon as the getter returns.
            using var _ = BeginApiScope();
            return ApiInstance;
        }
    }

    public RendererHostEltadorInstance(ILoggerFactory loggerFactory) :
        base(EltadorNativeApi.DefaultInterface, new RendererLogger(loggerFactory)) { }
}
