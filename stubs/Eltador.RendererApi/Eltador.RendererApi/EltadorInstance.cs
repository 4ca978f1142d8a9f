// Stand-in for the renderer API: the program's API instance; it attaches to a started embedded renderer, tracks whether it runs, raises the start/stop events and hands out API scopes.
using System.Runtime.CompilerServices;
using Eltador.RendererApi.EltadorAPI;
using GlmSharp;

namespace Eltador.RendererApi;

public class EltadorInstance : IEltadorInstance, IDisposable
{
    private readonly IEltadorApiNative _api;
    private readonly IRendererLogger _logger;
    private readonly string? _logFile;
    private readonly object _lock = new();
    private readonly ConditionalWeakTable<object, List<EventHandler>> _startedWeakHandlers = new();
    private readonly ConditionalWeakTable<object, List<EventHandler>> _stoppedWeakHandlers = new();
    private StandInRenderer? _renderer;
    private bool _areShuttingDownListenersRegistered;
    private bool _isDisposed;

    public EltadorInstance(IEltadorApiNative api, IRendererLogger logger)
        : this(api, logger, null)
    {
    }

    /// <summary>
    /// Also appends every renderer log line, as "[LEVEL] text", to <paramref name="logFile"/>.
    /// </summary>
    public EltadorInstance(IEltadorApiNative api, IRendererLogger logger, string? logFile)
    {
        _api = api ?? throw new ArgumentNullException(nameof(api));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _logFile = logFile;
        ApiInstance = _api.CreateApiInstance(Log);
    }

    public event EventHandler? EltadorStarted;

    public event EventHandler? EltadorStopped;

    public event EventHandler? EltadorStopRequested;

    public event EventHandler<RayTracedLightingStatusChangeEventArgs>? OnRayTracedSunShadowsStatusChanged;

    public event EventHandler<RayTracedLightingStatusChangeEventArgs>? OnRayTracedArtificialLightsStatusChanged;

    /// <summary>
    /// The native handle of this API instance, which the embedded renderer is started for.
    /// </summary>
    public nint ApiInstance { get; }

    public bool IsRunning => _renderer is { IsAlive: true };

    public void AddStartedWeakEventHandler(EventHandler handler, object owner) => AddWeakHandler(_startedWeakHandlers, handler, owner);

    public void AddStoppedWeakEventHandler(EventHandler handler, object owner) => AddWeakHandler(_stoppedWeakHandlers, handler, owner);

    public IEltadorApiScope BeginApiScope()
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        return new EltadorApiScope(_renderer, _api.GetHardwareApi(ApiInstance));
    }

    public string GetVersion() => _api.GetVersion();

    /// <summary>
    /// Makes this instance drive the running renderer <paramref name="eltador"/>: it adds its own
    /// close and error handlers to the given ones, is running from now on and raises EltadorStarted from the renderer's thread.
    /// </summary>
    public void AttachToExistingInstance(
        nint eltador,
        StartupParameters? startupParameters,
        ref EltadorCallbackOnCloseExt? onClose,
        ref EltadorCallbackProcRendererErrorExt? onRendererError)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        if (!NativeHandleTable.TryGet(eltador, out StandInRenderer? renderer) || !renderer.IsAlive)
        {
            throw new ArgumentException($"No running renderer 0x{eltador:X}.", nameof(eltador));
        }

        lock (_lock)
        {
            if (_renderer == renderer)
            {
                return;
            }

            _renderer = renderer;
        }

        renderer.Closed += () => Detach(renderer, "closed");
        onClose += (_, returnCode) => Detach(renderer, $"closed with return code {returnCode}");
        onRendererError += (info, errorCode) =>
        {
            Log(RendererLogLevel.Error, $"Renderer error {errorCode}: {info}");
            Detach(renderer, $"stopped by error {errorCode}");
            return true;
        };

        Log(RendererLogLevel.Info,
            $"Attached to renderer 0x{eltador:X} (rpc {startupParameters?.EnableRpc}, standalone {startupParameters?.Standalone}," +
            $" working directory set {startupParameters?.SetWorkingDirectory}, {startupParameters?.PreInitCommands?.Count ?? 0} pre-init command(s))");
        // Like the native renderer, the stand-in reports its start from its own thread.
        Task.Run(() =>
        {
            Raise(EltadorStarted, _startedWeakHandlers);

            // The stand-in lights in software, so ray-traced lighting is always available.
            var available = new RayTracedLightingStatusChangeEventArgs(RayTracedLightingStatusChange.Available);
            OnRayTracedSunShadowsStatusChanged?.Invoke(this, available);
            OnRayTracedArtificialLightsStatusChanged?.Invoke(this, available);
            Log(RendererLogLevel.Info, "Renderer started");
        });
    }

    /// <summary>
    /// Raises EltadorStopRequested when the process begins to exit while the renderer runs.
    /// </summary>
    public void RegisterShuttingDownListeners()
    {
        lock (_lock)
        {
            if (_areShuttingDownListenersRegistered)
            {
                return;
            }

            _areShuttingDownListenersRegistered = true;
        }

        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            if (IsRunning)
            {
                Log(RendererLogLevel.Info, "Process exiting: renderer stop requested");
                EltadorStopRequested?.Invoke(this, EventArgs.Empty);
            }
        };
    }

    /// <summary>
    /// Simulates a pick in the viewport (the stand-in has no mouse): the selection callbacks get it.
    /// </summary>
    public EltadorResult SimulateEntitySelection(uint modelId, uint instanceId, SelectionStatusChange statusChange, vec3 worldspacePosition) =>
        _renderer?.SimulateEntitySelection(modelId, instanceId, statusChange, worldspacePosition) ?? EltadorResult.NotRunning;

    /// <summary>
    /// Simulates picking an annotation: the annotation callbacks get it.
    /// </summary>
    public EltadorResult SimulateAnnotationSelection(int annotationId, SelectionStatusChange statusChange) =>
        _renderer?.SimulateAnnotationSelection(annotationId, statusChange) ?? EltadorResult.NotRunning;

    /// <summary>
    /// Simulates a right click in the viewport; pass uint.MaxValue as model id for empty space.
    /// </summary>
    public EltadorResult SimulateContextMenuRequest(uint modelId, uint instanceId) =>
        _renderer?.SimulateContextMenuRequest(modelId, instanceId) ?? EltadorResult.NotRunning;

    /// <summary>
    /// Simulates the renderer warning about the scene's bounding box.
    /// </summary>
    public EltadorResult SimulateBoundingBoxWarning(BoundingBoxFlags eventFlag, vec3 center, vec3 size) =>
        _renderer?.SimulateBoundingBoxWarning(eventFlag, center, size) ?? EltadorResult.NotRunning;

    /// <summary>
    /// Simulates the GPU running out of memory: ray-traced lighting becomes unavailable, reported
    /// from the renderer's own thread.
    /// </summary>
    public Task SimulateOutOfVideoMemory() => Task.Run(() =>
    {
        var unavailable = new RayTracedLightingStatusChangeEventArgs(RayTracedLightingStatusChange.Unavailable);
        OnRayTracedSunShadowsStatusChanged?.Invoke(this, unavailable);
        OnRayTracedArtificialLightsStatusChanged?.Invoke(this, unavailable);
    });

    /// <summary>
    /// Simulates a renderer error; when the error handlers handle it, the renderer is gone.
    /// </summary>
    public EltadorResult SimulateRendererError(string message, int errorCode) =>
        _renderer?.RaiseError(message, errorCode) ?? EltadorResult.NotRunning;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        lock (_lock)
        {
            _renderer = null;
        }

        _api.DestroyApiInstance(ApiInstance);
    }

    private void Detach(StandInRenderer renderer, string reason)
    {
        lock (_lock)
        {
            if (_renderer != renderer)
            {
                return;
            }

            _renderer = null;
        }

        Log(RendererLogLevel.Info, $"Renderer 0x{renderer.Handle:X} {reason}; detached");
        EltadorStopRequested?.Invoke(this, EventArgs.Empty);
        Raise(EltadorStopped, _stoppedWeakHandlers);
    }

    private static void AddWeakHandler(ConditionalWeakTable<object, List<EventHandler>> table, EventHandler handler, object owner)
    {
        ArgumentNullException.ThrowIfNull(handler);
        ArgumentNullException.ThrowIfNull(owner);
        List<EventHandler> handlers = table.GetValue(owner, _ => []);
        lock (handlers)
        {
            handlers.Add(handler);
        }
    }

    private void Raise(EventHandler? strongHandlers, ConditionalWeakTable<object, List<EventHandler>> weakHandlers)
    {
        var handlers = new List<EventHandler>();
        if (strongHandlers is not null)
        {
            handlers.AddRange(strongHandlers.GetInvocationList().Cast<EventHandler>());
        }

        foreach (KeyValuePair<object, List<EventHandler>> entry in (IEnumerable<KeyValuePair<object, List<EventHandler>>>)weakHandlers)
        {
            lock (entry.Value)
            {
                handlers.AddRange(entry.Value);
            }
        }

        foreach (EventHandler handler in handlers)
        {
            try
            {
                handler(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Log(RendererLogLevel.Error, $"An EltadorInstance event handler threw: {e}");
            }
        }
    }

    private void Log(RendererLogLevel level, string text)
    {
        _logger.Log(level, text);
        if (_logFile is null)
        {
            return;
        }

        lock (_lock)
        {
            File.AppendAllText(_logFile, $"[{LevelTag(level)}] {text}{Environment.NewLine}");
        }
    }

    private static string LevelTag(RendererLogLevel level) => level switch
    {
        RendererLogLevel.Debug => "DEBUG",
        RendererLogLevel.Info => "INFO",
        RendererLogLevel.Warning => "WARNING",
        RendererLogLevel.Error => "ERROR",
        _ => "FATAL",
    };
}
