/*
 * Wraps the connection to the notification-center service for the renderer. Connecting finds the
 * service pipes, creates a manager, forwards its events with this object as sender, starts a
 * background listener and reports product start with client details. _managerTask holds the latest
 * connect or disconnect operation, and each new one awaits the previous one, so calls run in order
 * and the task's result tells whether a manager is live. Opening the main window converts a
 * control's bounds to screen pixels for placement. Disconnecting reports product stop, disposes
 * the manager and waits for the listener; disposal does the same under a time limit and then
 * blocks further calls.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Styling;
using Avalonia.VisualTree;
using Chaos.Diagnostics;
using Chaos.NotificationManager;
using Chaos.NotificationManager.Adapter.Dto;
using Chaos.NotificationManager.Client;
using Chaos.NotificationManager.Shared;
using Eltador.Cad;
using Eltador.EltadorSettings.Localization;
using Eltador.License;
using Eltador.License.Utils;
using NotificationManager = Chaos.NotificationManager.NotificationManager;

namespace Eltador.RendererHost;

/// <summary>
///     The service wrapper of the Chaos Notification Center client.
/// </summary>
public sealed class ChaosNotifications : ObservableObject, IChaosNotifications
{
    /// <summary>
    /// Upper bound on the disconnect that DisposeAsync runs; its token cancels both the wait for
    /// the previous operation and the stop report.
    /// </summary>
    private static readonly TimeSpan ShutdownTimeout = TimeSpan.FromSeconds(3);

    private readonly IVersionReader _versionReader;

    private readonly ICadEnvironment _cadEnvironment;

    private readonly ILanguagesProvider _languagesProvider;

    private readonly ICgAuthInfoProvider _cgAuthInfoProvider;

    private readonly IFingerprintProvider _fingerprintProvider;

    private readonly ILogger _logger;

    /// <summary>
    /// Canceled only by DisposeAsync. It is linked into every public call's token, and once it is
    /// canceled GetCombinedCts throws ObjectDisposedException and DisconnectAsync stops queuing new
    /// work.
    /// </summary>
    private readonly CancellationTokenSource _disposeCts;

    /// <summary>
    /// Latest connect or disconnect operation; its result is the live manager, or null when not
    /// connected. It starts as a completed null task so that the first connect has something to
    /// await.
    /// </summary>
    private Task<NotificationManager?> _managerTask;

    /// <summary>
    /// Continuation of the manager's event listener; null until a connect creates the manager, and
    /// set back to null after a disconnect has awaited it.
    /// </summary>
    private Task? _clientEventProcessTask;

    /// <summary>
    /// Backing values for the two properties below; they change only when the manager raises
    /// NotificationsChanged.
    /// </summary>
    private int _unreadNotificationCount;

    private NotificationSeverity? _maxUnreadSeverity;

    public ChaosNotifications(
        IVersionReader versionReader, 
        ICadEnvironment cadEnvironment, 
        ILanguagesProvider languagesProvider,
        ICgAuthInfoProvider cgAuthInfoProvider,
        IFingerprintProvider fingerprintProvider,
        ILogger logger)
    {
        _versionReader = versionReader;
        _cadEnvironment = cadEnvironment;
        _languagesProvider = languagesProvider;
        _cgAuthInfoProvider = cgAuthInfoProvider;
        _fingerprintProvider = fingerprintProvider;
        _logger = logger;

        _disposeCts = new();
        _managerTask = Task.FromResult<NotificationManager?>(null);
    }

    /// <inheritdoc/>
    /// <remarks>
    ///     The event may be raised on a thread pool thread, UI thread should sync themselves.
    /// </remarks>
    public event EventHandler<EventArgs>? MainWindowClosed;

    /// <inheritdoc/>
    /// <remarks>
    ///     The event may be raised on a thread pool thread, UI thread should sync themselves.
    /// </remarks>
    public event EventHandler<EventArgs>? MainWindowRequested;

    /// <inheritdoc/>
    public int UnreadNotificationCount
    {
        get => _unreadNotificationCount;
        private set => SetProperty(ref _unreadNotificationCount, value);
    }

    /// <inheritdoc/>
    public NotificationSeverity? MaxUnreadSeverity
    {
        get => _maxUnreadSeverity;
        private set => SetProperty(ref _maxUnreadSeverity, value);
    }

    /// <inheritdoc/>
    /// <remarks>
    ///     The event may be raised on a thread pool thread, UI thread should sync themselves.
    /// </remarks>
    public event EventHandler<NotificationsChangedEventArgs>? NotificationsChanged;

    /// <inheritdoc/>
    /// <remarks>
    ///     The event may be raised on a thread pool thread, UI thread should sync themselves.
    /// </remarks>
    public event EventHandler<ToastReceivedEventArgs>? ToastReceived;

    /// <inheritdoc/>
    /// <remarks>
    ///     The event may be raised on a thread pool thread, UI thread should sync themselves.
    /// </remarks>
    public event EventHandler<ToastDisplayEventArgs>? ToastOpened;

    /// <inheritdoc/>
    /// <remarks>
    ///     The event may be raised on a thread pool thread, UI thread should sync themselves.
    /// </remarks>
    public event EventHandler<ToastDisplayEventArgs>? ToastClosed;

    /// <inheritdoc/>
    public Task ConnectAsync(CancellationToken cancellationToken = default)
    {
        // ConnectImplAsync reads _managerTask before this assignment, so the new connect awaits
        // the previous operation, and if a manager is already live it returns that manager without
        // reconnecting.
        return _managerTask = ConnectImplAsync(cancellationToken);
    }

    #region Public services

    /// <inheritdoc/>
    public async Task<bool> RequestMainWindowAsync(Control target, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Requesting Chaos Notification Center main window...");

        // Replaces cancellationToken with one that also fires on disposal, and throws
        // ObjectDisposedException if this object is already disposed.
        using var cts = GetCombinedCts(ref cancellationToken);

        // Waits for any connect or disconnect in flight; a connect that faulted rethrows its fault
        // here.
        var manager = await _managerTask.WaitAsync(cancellationToken);
        if (manager is not null)
        {
            // Only a Window top level supplies a platform handle here; a control hosted elsewhere,
            // or not yet attached, makes this throw.
            var native = TopLevel.GetTopLevel(target) as Window;
            if (native?.TryGetPlatformHandle()?.Handle is not { } hwnd)
                throw new InvalidOperationException("Cannot find target window handle");

            if (target.GetTransformedBounds() is not { Bounds: var bounds, Transform: var transform })
                throw new InvalidOperationException("Cannot find target bounds");

            // Bounds are in the control's own coordinates; applying the transform to the visual
            // root gives an axis-aligned rect in window coordinates, even for rotated or scaled
            // controls.
            var aabb = bounds.TransformToAABB(transform);
            // PointToScreen applies the window position and DPI scaling. Example: a 100x30 button
            // at (20,40) in a window whose client origin is at screen (500,300), at scaling 1,
            // yields (520,340) to (620,370).
            var screenAabb = new PixelRect(native.PointToScreen(aabb.TopLeft), native.PointToScreen(aabb.BottomRight));

            // Any theme variant other than Dark, including custom ones, is sent as Light.
            var response = await manager.RequestMainWindowAsync(
                targetWindow: hwnd,
                placementRect: new PlacementRect
                {
                    Left = screenAabb.X,
                    Top = screenAabb.Y,
                    Right = screenAabb.Right,
                    Bottom = screenAabb.Bottom,
                },
                theme: native.ActualThemeVariant == ThemeVariant.Dark ? Theme.Dark : Theme.Light,
                cancellationToken
            );

            _logger.LogInformation($"Chaos Notification Center main window {(response.WindowOpened ? "opened" : "did NOT open")}.");
            return response.WindowOpened;
        }

        // Reached when no connect has succeeded, or after a disconnect, since _managerTask then
        // yields null.
        throw new InvalidOperationException("Not connected to the notification service.");
    }

    /// <inheritdoc/>
    public Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        // After disposal no new disconnect is queued, and the last operation is returned
        // unchanged.
        if (!_disposeCts.IsCancellationRequested)
            _managerTask = DisconnectImplAsync(cancellationToken);

        return _managerTask;
    }

    #endregion

    private async Task<NotificationManager?> ConnectImplAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Connecting to Chaos Notification Center service...");

        using var cts = GetCombinedCts(ref cancellationToken);

        // Awaits the operation that was current when ConnectAsync ran, which keeps connects and
        // disconnects in order.
        var manager = await _managerTask.WaitAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        if (manager is not null)
            return manager;

        var (outputPipe, inputPipe) = await NotificationServiceLocator.LocateAsync(cancellationToken);

        manager = new NotificationManager(outputPipe, inputPipe, new NotificationsLogger(_logger));
        // The properties are updated before the event is raised, so handlers read the new count
        // and severity; every forwarded event uses this object as sender.
        manager.NotificationsChanged += (s, e) =>
        {
            UnreadNotificationCount = e.UnreadCount;
            MaxUnreadSeverity = e.MaxSeverity;
            NotificationsChanged?.Invoke(this, e);
        };
        manager.MainWindowClosed += (s, e) => MainWindowClosed?.Invoke(this, e);
        manager.MainWindowRequested += (s, e) => MainWindowRequested?.Invoke(this, e);
        manager.ToastReceived += (s, e) => ToastReceived?.Invoke(this, e);
        manager.ToastOpened += (s, e) => ToastOpened?.Invoke(this, e);
        manager.ToastClosed += (s, e) => ToastClosed?.Invoke(this, e);

        // The listener gets no token, so it outlives the connect call. The continuation logs the
        // listener's fault, unwrapped to the first inner exception, or its cancellation. The
        // continuation is itself skipped once _disposeCts is canceled.
        _clientEventProcessTask = manager.ListenForEventsAsync(CancellationToken.None).ContinueWith(
            t =>
            {
                if (t.IsFaulted)
                    _logger.LogException(t.Exception.InnerException ?? t.Exception);
                else if (t.IsCanceled)
                    _logger.LogError("Chaos Notification service connection terminated prematurely.");
            },
            _disposeCts.Token
        );

        // ClientInfo is built inside the try, so an unsupported OS or host also lands in the
        // catch, where it is logged and rethrown, faulting the connect task.
        try
        {
            await manager.SendProductStartedEventAsync(
                productInfo: new ClientInfo
                {
                    OperatingSystem = System.OperatingSystem.IsWindows()
                        ? Chaos.NotificationManager.Adapter.Dto.OperatingSystem.Windows
                        : System.OperatingSystem.IsMacOS()
                            ? Chaos.NotificationManager.Adapter.Dto.OperatingSystem.Mac
                            : System.OperatingSystem.IsLinux()
                                ? Chaos.NotificationManager.Adapter.Dto.OperatingSystem.Linux
                                : throw new PlatformNotSupportedException(),
                    OperatingSystemVersion = Environment.OSVersion.Version.ToString(),
                    ProductName = ProductName.Eltador4,
                    ProductVersion = _versionReader.ReadProductVersion(),
                    HostName = _cadEnvironment.HostCad switch
                    {
                        HostCad.Rhino => Chaos.NotificationManager.Adapter.Dto.HostName.Rhino,
                        HostCad.Revit => Chaos.NotificationManager.Adapter.Dto.HostName.Revit,
                        HostCad.SketchUp => Chaos.NotificationManager.Adapter.Dto.HostName.SketchUp,
                        HostCad.Archicad => Chaos.NotificationManager.Adapter.Dto.HostName.Archicad,
                        HostCad.Standalone => Chaos.NotificationManager.Adapter.Dto.HostName.Standalone,
                        _ => throw new NotImplementedException(),
                    },
                    HostVersion = _cadEnvironment.CadVersionInformation.ToSemanticString(),
                    ProductLanguage = _languagesProvider.ActiveLanguage.Name,
                    LicensingMode = _cgAuthInfoProvider.Settings?.IsCloudLicensing ?? false
                        ? Chaos.NotificationManager.Adapter.Dto.LicensingMode.Cloud
                        : Chaos.NotificationManager.Adapter.Dto.LicensingMode.Local,
                    DeviceId = Convert.ToBase64String(_fingerprintProvider.GetFingerprint()),
                    Hardware = null,
                },
                cancellationToken
            ).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            if (e is not OperationCanceledException)
                _logger.LogException(e, "Failed to report product startup");
            await manager.DisposeAsync().ConfigureAwait(false);
            throw;
        }

        _logger.LogInformation("Successfully connected to Chaos Notification Center service.");

        return manager;
    }

    private async Task<NotificationManager?> DisconnectImplAsync(CancellationToken cancellationToken = default)
    {
        NotificationManager? manager;
        try
        {
            // Waits for the prior operation. If it faulted or was canceled, other than by this
            // call's token, the fault is dropped and null is returned, which resets _managerTask
            // so a later connect starts fresh.
            manager = await _managerTask.WaitAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (Exception e) when (e is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            return null;
        }

        if (manager is null)
            return null;

        _logger.LogInformation("Disconnecting from Chaos Notification Center service...");
        // The stop report is sent before the manager is disposed; a failed report is logged and
        // never prevents disposal.
        await using (manager.ConfigureAwait(continueOnCapturedContext: false))
        {
            try
            {
                await manager.SendProductStoppedEventAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _logger.LogException(e, "Failed to report product shutdown");
            }
        }

        if (_clientEventProcessTask is not null)
        {
            // SuppressThrowing also absorbs the cancellation the continuation receives when
            // _disposeCts was canceled first.
            await _clientEventProcessTask.ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            _clientEventProcessTask = null;
        }

        _logger.LogInformation("Successfully disconnected from Chaos Notification Center service.");

        // A null result marks the state as disconnected for the next operation that awaits
        // _managerTask.
        return null;
    }

    private CancellationTokenSource GetCombinedCts(ref CancellationToken localCancellationToken)
    {
        ObjectDisposedException.ThrowIf(_disposeCts.IsCancellationRequested, this);

        // The caller must dispose the returned source, which every caller here does with using.
        var cts = CancellationTokenSource.CreateLinkedTokenSource(localCancellationToken, _disposeCts.Token);
        localCancellationToken = cts.Token;

        return cts;
    }

    /// <inheritdoc/>
    public async ValueTask DisposeAsync()
    {
        // The timeout token limits only the disconnect; _disposeCts is canceled afterwards, which
        // aborts any other call still waiting.
        using (var cts = new CancellationTokenSource(ShutdownTimeout))
        {
            try
            {
                await DisconnectImplAsync(cts.Token);
            }
            catch (OperationCanceledException)
            {
            }
        }

        _disposeCts.Cancel();
        _disposeCts.Dispose();
    }

    /// <summary>
    ///     The logger that redirects Chaos Notification Center logging to the main renderer logger.
    /// </summary>
    public class NotificationsLogger : ILogSource
    {
        private readonly ILogger _logger;

        public NotificationsLogger(ILogger logger)
        {
            _logger = logger;
        }

        public string Name => "NotificationManager";

        /// <summary>
        /// Uses the same level mapping as Log, so an unknown level throws here too.
        /// </summary>
        public bool IsEnabled(Chaos.Diagnostics.LogLevel logLevel) => _logger.IsEnabled(GetLogLevel(logLevel));

        public void Log(in Chaos.Diagnostics.LogMessage message)
        {
            // Example: the text "Send failed" with an exception gives "Send failed", a newline,
            // "Stacktrace:" and the exception's ToString; with neither part, nothing is logged.
            var payload = (message.Message, message.Exception) switch
            {
                ({ } text, { } exception) => $"{text}\nStacktrace:{exception}",
                ({ } text, null) => text,
                (null, { } exception) => exception.ToString(),
                _ => null,
            };

            if (payload is not null)
            {
                // Verbose maps to Debug and Off maps to None; any other level throws
                // InvalidOperationException.
                _logger.Log(message.LogLevel switch
                {
                    Chaos.Diagnostics.LogLevel.Verbose => LogLevel.Debug,
                    Chaos.Diagnostics.LogLevel.Information => LogLevel.Information,
                    Chaos.Diagnostics.LogLevel.Warning => LogLevel.Warning,
                    Chaos.Diagnostics.LogLevel.Error => LogLevel.Error,
                    Chaos.Diagnostics.LogLevel.Critical => LogLevel.Critical,
                    Chaos.Diagnostics.LogLevel.Off => LogLevel.None,
                    _ => throw new InvalidOperationException(),
                }, payload);
            }
        }

        private static LogLevel GetLogLevel(Chaos.Diagnostics.LogLevel loglevel) => loglevel switch
        {
            Chaos.Diagnostics.LogLevel.Verbose => LogLevel.Debug,
            Chaos.Diagnostics.LogLevel.Information => LogLevel.Information,
            Chaos.Diagnostics.LogLevel.Warning => LogLevel.Warning,
            Chaos.Diagnostics.LogLevel.Error => LogLevel.Error,
            Chaos.Diagnostics.LogLevel.Critical => LogLevel.Critical,
            Chaos.Diagnostics.LogLevel.Off => LogLevel.None,
            _ => throw new InvalidOperationException(),
        };
    }
}
