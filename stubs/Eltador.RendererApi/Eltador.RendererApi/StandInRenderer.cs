// Stand-in for the native renderer: one running renderer behind a handle; it keeps its settings, camera, sun, selection and window state and serves every API (this part: life cycle, window, processing state, console variables).
using System.Globalization;
using Eltador.RendererApi.Dto;
using Eltador.RendererApi.EltadorAPI;
using Eltador.RendererApi.Interactions;

namespace Eltador.RendererApi;

/// <summary>
/// Callbacks are raised in order on a background thread, as a native renderer raises them on its
/// own thread; the state they report is already in place when they run.
/// </summary>
internal sealed partial class StandInRenderer :
    IEltadorCameraApi,
    IEltadorSunAndLocationApi,
    IEltadorSettingsApi,
    IEltadorCaptureApi,
    IEltadorSelectionApi,
    IEltadorAnnotationApi,
    IEltadorBoundingBoxApi,
    IEltadorInteractionApi,
    IEltadorWorldApi,
    IEltadorStreamingApi
{
    private readonly object _lock = new();
    private readonly object _dispatchLock = new();
    private readonly Action<RendererLogLevel, string> _log;
    private readonly Dictionary<string, string> _settings = new(StringComparer.OrdinalIgnoreCase);
    private readonly EltadorCallbackOnCloseExt? _onClose;
    private readonly EltadorCallbackProcRendererErrorExt? _onRendererError;
    private readonly EltadorNativeWindowApi.EltadorEmbeddedWindowCallbacks _windowCallbacks;
    private readonly nint _userInfo;
    private Task _callbackQueue = Task.CompletedTask;
    private EmbeddedWindowRect _windowRect;
    private bool _isFocused;
    private bool _isMinimized;
    private RendererProcessingStateFlags _processingState = RendererProcessingStateFlags.Loading;
    private EltadorCallbackRendererProcessingStatus? _processingCallback;
    private nint _processingCallbackUserData;
    private volatile bool _isAlive = true;

    public StandInRenderer(
        ApiInstanceRecord apiInstance,
        EmbeddedWindowRect windowRect,
        nint userInfo,
        EltadorCallbackOnCloseExt? onClose,
        EltadorCallbackProcRendererErrorExt? onRendererError,
        EltadorNativeWindowApi.EltadorEmbeddedWindowCallbacks windowCallbacks)
    {
        _log = apiInstance.Log;
        _windowRect = windowRect;
        _userInfo = userInfo;
        _onClose = onClose;
        _onRendererError = onRendererError;
        _windowCallbacks = windowCallbacks;
        _camera = CreateDefaultCamera();
        _timeData = CreateDefaultTimeData();
        Handle = NativeHandleTable.Add(this);
    }

    /// <summary>
    /// Raised once when the renderer is gone (closed, or stopped by a handled error).
    /// </summary>
    public event Action? Closed;

    public nint Handle { get; }

    /// <summary>
    /// The renderer's (pretend) native window; unique, nonzero, and no key of the handle table.
    /// </summary>
    public nint NativeWindowHandle => Handle + 8;

    public bool IsAlive => _isAlive;

    /// <summary>
    /// Runs the pre-init console lines, then reports initialization and the idle state on the
    /// callback thread.
    /// </summary>
    public void Initialize(IEnumerable<string> preInitCommands)
    {
        foreach (string command in preInitCommands)
        {
            ExecuteConsoleCommand(command, logCommand: true);
        }

        Log(RendererLogLevel.Info, $"Renderer 0x{Handle:X} started in a {_windowRect.Width}x{_windowRect.Height} window");
        Post(() =>
        {
            SetProcessingState(RendererProcessingStateFlags.Idle);
            _windowCallbacks.OnInitialized?.Invoke(_userInfo, EltadorResult.Ok);
        });
    }

    /// <summary>
    /// Ends the renderer and calls the close callback given at start; false if it had already ended.
    /// </summary>
    public bool Close(int returnCode) => Shutdown($"closed with return code {returnCode}", () => _onClose?.Invoke(_userInfo, returnCode));

    /// <summary>
    /// Reports a renderer error to the error callback given at start; when that handles it, the
    /// renderer is gone afterwards (without a close callback), as after a native renderer crash.
    /// </summary>
    public EltadorResult RaiseError(string message, int errorCode)
    {
        if (!_isAlive)
        {
            return EltadorResult.NotRunning;
        }

        Log(RendererLogLevel.Error, $"Renderer error {errorCode}: {message}");
        if (_onRendererError?.Invoke(message, errorCode) == true)
        {
            Shutdown($"stopped after handled error {errorCode}", null);
        }

        return EltadorResult.Ok;
    }

    public EltadorResult GetNativeWindowHandle(out nint windowHandle)
    {
        windowHandle = _isAlive ? NativeWindowHandle : 0;
        return _isAlive ? EltadorResult.Ok : EltadorResult.NotRunning;
    }

    public EltadorResult SetFocus(bool isFocused) => Update(() => _isFocused = isFocused, $"focus {isFocused}");

    public EltadorResult SetMinimized(bool isMinimized) => Update(() => _isMinimized = isMinimized, $"minimized {isMinimized}");

    public EltadorResult SetWindowRect(EmbeddedWindowRect windowRect) => Update(() => _windowRect = windowRect, $"window rect {windowRect}");

    public EltadorResult SetProcessingStateCallback(EltadorCallbackRendererProcessingStatus callback, nint userData)
    {
        RendererProcessingStateFlags current;
        lock (_lock)
        {
            if (!_isAlive)
            {
                return EltadorResult.NotRunning;
            }

            _processingCallback = callback;
            _processingCallbackUserData = userData;
            current = _processingState;
        }

        // The first report tells the new listener where the renderer stands.
        Post(() => callback(current, current, userData));
        return EltadorResult.Ok;
    }

    public EltadorResult UnregisterProcessingStateCallback()
    {
        lock (_lock)
        {
            _processingCallback = null;
            return _isAlive ? EltadorResult.Ok : EltadorResult.NotRunning;
        }
    }

    /// <summary>
    /// Blocks until nothing (no loading, no capture) keeps the renderer busy.
    /// </summary>
    public EltadorResult WaitForIdle()
    {
        lock (_lock)
        {
            while (_isAlive && _processingState != RendererProcessingStateFlags.Idle)
            {
                Monitor.Wait(_lock, 100);
            }

            return _isAlive ? EltadorResult.Ok : EltadorResult.NotRunning;
        }
    }

    public EltadorResult SetSettingsValue(string name, string value)
    {
        if (string.IsNullOrWhiteSpace(name) || value is null)
        {
            return EltadorResult.InvalidArgument;
        }

        name = name.Trim();
        value = value.Trim();
        if (bool.TryParse(value, out bool flag))
        {
            value = flag ? "1" : "0";
        }

        lock (_lock)
        {
            if (!_isAlive)
            {
                return EltadorResult.NotRunning;
            }

            _settings[name] = value;
        }

        Log(RendererLogLevel.Info, $"{name} = {value}");
        // 1 is orbiting; 0 is a free mode (fly or walk), which the program has already chosen.
        if (string.Equals(name, nameof(SetRendererValue.sp_fly), StringComparison.OrdinalIgnoreCase) && value == "1")
        {
            SetMovementMode(MovementMode.Orbit);
        }

        return EltadorResult.Ok;
    }

    public EltadorResult ExecuteConsoleCommand(string command, bool logCommand)
    {
        if (string.IsNullOrWhiteSpace(command))
        {
            return EltadorResult.InvalidArgument;
        }

        if (logCommand)
        {
            Log(RendererLogLevel.Info, $"> {command.Trim()}");
        }

        string[] parts = command.Trim().Split((char[]?)null, 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 2)
        {
            return SetSettingsValue(parts[0], parts[1]);
        }

        // A line without a value is a command; the stand-in has nothing to run for it.
        Log(RendererLogLevel.Debug, $"Command {parts[0]}");
        return _isAlive ? EltadorResult.Ok : EltadorResult.NotRunning;
    }

    private string? GetSetting(string name)
    {
        lock (_lock)
        {
            return _settings.GetValueOrDefault(name);
        }
    }

    private bool GetBoolSetting(string name) => GetSetting(name) is { } value &&
        (value == "1" || (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) && number != 0));

    private void SetProcessingState(RendererProcessingStateFlags state)
    {
        RendererProcessingStateFlags previous;
        EltadorCallbackRendererProcessingStatus? callback;
        nint userData;
        lock (_lock)
        {
            previous = _processingState;
            _processingState = state;
            callback = _processingCallback;
            userData = _processingCallbackUserData;
            Monitor.PulseAll(_lock);
        }

        if (callback is not null && previous != state)
        {
            Post(() => callback(state, previous, userData));
        }
    }

    private EltadorResult Update(Action change, string description)
    {
        lock (_lock)
        {
            if (!_isAlive)
            {
                return EltadorResult.NotRunning;
            }

            change();
        }

        Log(RendererLogLevel.Debug, description);
        return EltadorResult.Ok;
    }

    private bool Shutdown(string reason, Action? notify)
    {
        CaptureJob? capture;
        StreamJob[] streams;
        lock (_lock)
        {
            if (!_isAlive)
            {
                return false;
            }

            _isAlive = false;
            capture = _capture;
            streams = [.. _streams.Values];
            _streams.Clear();
            _processingCallback = null;
            Monitor.PulseAll(_lock);
        }

        capture?.Cancellation.Cancel();
        foreach (StreamJob stream in streams)
        {
            stream.Cancellation.Cancel();
        }

        NativeHandleTable.Remove(Handle);
        Log(RendererLogLevel.Info, $"Renderer 0x{Handle:X} {reason}");
        notify?.Invoke();
        Interlocked.Exchange(ref Closed, null)?.Invoke();
        return true;
    }

    /// <summary>
    /// Queues <paramref name="callback"/> on the renderer's callback thread, after every callback
    /// queued before it; an exception it throws is logged.
    /// </summary>
    private void Post(Action callback)
    {
        lock (_dispatchLock)
        {
            _callbackQueue = _callbackQueue.ContinueWith(
                _ =>
                {
                    try
                    {
                        callback();
                    }
                    catch (Exception e)
                    {
                        Log(RendererLogLevel.Error, $"A renderer callback threw: {e}");
                    }
                },
                CancellationToken.None,
                TaskContinuationOptions.None,
                TaskScheduler.Default);
        }
    }

    private void Log(RendererLogLevel level, string text)
    {
        try
        {
            _log(level, text);
        }
        catch
        {
            // A failing log sink must not break the renderer.
        }
    }
}
