/*
 * Runs one native embedded renderer per process and exposes its focus, minimize, bounds and
 * lifetime to the UI. StartRendererAsync claims the single static slot, and StartAsync pins the
 * start-up data, hands delegates to the native start call and awaits the OnInitialized callback.
 * Native callbacks then keep the cached focus and minimize state current, can clear the handle on
 * renderer errors, and trigger disposal on close. DestroyRenderer runs exactly once, whether it is
 * reached through DisposeAsync or OnClose. It uninitializes the handle, frees the static slot and
 * signals the exit wait used by WaitForRendererExitAsync.
 */
using System;
using Avalonia.Threading;
using Eltador.RendererApi;
using static Eltador.RendererApi.EltadorNativeApi;
using static Eltador.RendererApi.EltadorNativeWindowApi;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Text;
using Avalonia;
using Eltador.FeatureFlags;

namespace Eltador.RendererHost
{
    public partial class EltadorRendererManager : IAsyncDisposable
    {
        /// <summary>
        /// Each construction takes the next value of the static counter, so the first manager gets
        /// 1.
        /// </summary>
        public int Id { get; } = ++_nextId;

        /// <summary>
        /// Claimed atomically in StartRendererAsync and released in DestroyRenderer only while it
        /// still points at that manager, so at most one renderer is started at a time.
        /// </summary>
        private static EltadorRendererManager? _currentManager;
        private static int _nextId;
        /// <summary>
        /// Holds the tuple of delegates handed to native code so they stay reachable while the
        /// renderer may call them; DestroyRenderer swaps it to null, which also marks the renderer
        /// as destroyed.
        /// </summary>
        private static object? _nativeDelegates;

        /// <summary>
        /// Native renderer handle; zero means not running, and it is zeroed by a handled renderer
        /// error or by DestroyRenderer.
        /// </summary>
        private nint _eltador;

        /// <summary>
        /// Reset when the renderer starts and set by DestroyRenderer; WaitForRendererExitAsync
        /// blocks on it.
        /// </summary>
        private readonly ManualResetEvent _exitWait = new(false);

        /// <summary>
        /// Created once by DisposeAsync, so every later dispose call returns the same task.
        /// </summary>
        private Task? _destroyTask;
        /// <summary>
        /// Shared by concurrent idle waiters; it is non-null only while an idle callback is
        /// registered.
        /// </summary>
        private TaskCompletionSource? _idleTask;

        /// <summary>
        /// These are passed by ref to AttachApiInstance, so an attached instance can install its
        /// own close and error handlers, which then take priority over the ones given at start.
        /// </summary>
        private StartupParameters? _apiStartupParams;
        private EltadorAPI.EltadorCallbackOnCloseExt? _apiOnClose;
        private EltadorAPI.EltadorCallbackProcRendererErrorExt? _apiOnRendererError;
        private EltadorAPI.EltadorCallbackRendererProcessingStatus? _apiOnRendererProcessingStatusChanged;

        private bool _isFocused;
        private bool _isMinimized;

        public bool IsRunning => _eltador != IntPtr.Zero;

        public event EventHandler<EventArgs>? IsFocusedChanged;

        public nint WindowHandle
        {
            get
            {
                // Any non-Ok result, including the not-running case, yields 0 instead of an
                // exception.
                if (EltadorEmbeddedWindow_GetNativeWindowHandle(_eltador, out nint handle) != EltadorResult.Ok)
                {
                    return 0;
                }
                return handle;
            }
        }

        public bool IsFocused
        {
            get => _isFocused;
            set
            {
                // Verify throws before the field is written, so a failed native call leaves the
                // cached value unchanged.
                Verify(EltadorEmbeddedWindow_TriggerFocusChanged(_eltador, value));
                _isFocused = value;
            }
        }

        public bool IsMinimized
        {
            get => _isMinimized;
            set
            {
                // While the renderer is not running, only the cached value changes; StartAsync
                // re-sends it after initialization.
                if (IsRunning)
                {
                    Verify(EltadorEmbeddedWindow_TriggerMinimizeChanged(_eltador, value));
                }
                _isMinimized = value;
            }
        }

        public static async Task<EltadorRendererManager> StartRendererAsync(
            IFeatureFlagProvider featureFlagProvider,
            nint apiInstance,
            nint windowHandle,
            PixelRect windowRect,
            EltadorNativeWindowApi.EltadorEmbeddedWindowInitParams initParams,
            EltadorAPI.EltadorCallbackOnCloseExt? onClose,
            EltadorAPI.EltadorCallbackProcRendererErrorExt? onRendererError = null,
            EltadorEmbeddedWindowCallbacks windowCallbacks = default,
            CancellationToken cancellationToken = default)
        {
            var manager = new EltadorRendererManager();
            // The slot is claimed before any other work, so a second concurrent start fails fast
            // with the Id of the running manager.
            var prevManager = Interlocked.CompareExchange(ref _currentManager, manager, null);
            if (prevManager != null)
            {
                throw new InvalidOperationException($"Eltador instance #{prevManager.Id} is already running.");
            }

            try
            {
                Dispatcher.UIThread.VerifyAccess();

                await manager.StartAsync(
                        featureFlagProvider, apiInstance,
                        windowHandle, windowRect, initParams,
                        onClose, onRendererError, windowCallbacks, cancellationToken)
                    .ConfigureAwait(false);
            }
            catch
            {
                // A start that fails before the renderer runs frees the slot for the next start.
                Interlocked.CompareExchange(ref _currentManager, null, manager);
                throw;
            }

            return manager;
        }

        private async Task StartAsync(
            IFeatureFlagProvider featureFlagProvider,
            nint apiInstance,
            nint windowHandle,
            PixelRect windowRect,
            EltadorNativeWindowApi.EltadorEmbeddedWindowInitParams initParams,
            EltadorAPI.EltadorCallbackOnCloseExt? onClose,
            EltadorAPI.EltadorCallbackProcRendererErrorExt? onRendererError,
            EltadorEmbeddedWindowCallbacks windowCallbacks,
            CancellationToken cancellationToken)
        {
            // The combined delegate runs the caller's callback first and then OnClose; with a null
            // onClose, only OnClose runs.
            onClose += OnClose;
            // A handler installed through AttachApiInstance wins over the one passed here; with
            // neither, the error counts as handled. A handled error zeroes the handle, so
            // IsRunning becomes false without an uninitialize call.
            EltadorAPI.EltadorCallbackProcRendererErrorExt onRendererErrorInternal = (info, e) =>
            {
                var handled = true;

                if (_apiOnRendererError != null)
                {
                    handled = _apiOnRendererError(info, e);
                }
                else if (onRendererError != null)
                {
                    handled = onRendererError(info, e);
                }

                if (handled)
                {
                    _eltador = 0;
                }
                return handled;
            };
            // Asynchronous continuations keep the awaiting code from running inline on the native
            // callback thread that completes this source.
            var initTcs = new TaskCompletionSource<EltadorResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            windowCallbacks.OnInitialized += (_, r) =>
            {
                if (r == EltadorResult.Ok)
                {
                    initTcs.SetResult(r);
                }
                else
                {
                    initTcs.SetException(new EltadorInitializationException(r, "Failed to start rendering into embedded window. More information is available in the renderer logs."));
                }
            };
            windowCallbacks.OnMinimizeChange += OnMinimizeChanged;
            windowCallbacks.OnFocusChange += OnFocusChanged;

            GCHandle[]? preInitHandles = null;
            GCHandle? preInitHandle = null;
            // Each command becomes a pinned UTF-8 buffer with a trailing null, and a pinned array
            // holds their addresses. For example, ["a","bc"] gives buffers of 2 and 3 bytes, a
            // two-entry pointer array and a PreInitCommandsCount of 2.
            if (initParams.PreInitCommands?.Any() == true)
            {
                preInitHandles = initParams.PreInitCommands
                    .Select(s => GCHandle.Alloc(System.Text.Encoding.UTF8.GetBytes(s + '\0'), GCHandleType.Pinned))
                    .ToArray();
                preInitHandle = GCHandle.Alloc(preInitHandles
                        .Select(h => h.AddrOfPinnedObject())
                        .ToArray(),
                    GCHandleType.Pinned);
            }

            var nativeInitParams = new EltadorNativeWindowApi.EltadorEmbeddedWindowInitParams_Native
            {
                EnableRpc = initParams.EnableRpc,
                IsStandalone = initParams.IsStandalone,
                EnableVideoPathEditor = initParams.EnableVideoPathEditor,
                HostApplication = initParams.HostApplication,
                WorkingDirectory = initParams.WorkingDirectory,
                PreInitCommands = preInitHandle?.AddrOfPinnedObject() ?? IntPtr.Zero,
                PreInitCommandsCount = initParams.PreInitCommands?.Length ?? 0
            };
            // Kept so AttachApiInstance can describe how this renderer was started.
            _apiStartupParams = new StartupParameters
            {
                EnableRpc = initParams.EnableRpc,
                SetWorkingDirectory = initParams.WorkingDirectory != null,
                Standalone = initParams.IsStandalone,
                PreInitCommands = initParams.PreInitCommands?.ToList()
            };

            try
            {
                // Stored before the native call so the delegates are already rooted when the
                // renderer first invokes them.
                _nativeDelegates = (onClose, onRendererErrorInternal, windowCallbacks);
                _exitWait.Reset();

                // Windows, or the feature flag, selects the newer start entry point; both receive
                // identical arguments.
                if (OperatingSystem.IsWindows() || featureFlagProvider.NewWindowEmbedding.IsEnabled)
                {
                    Verify(EltadorEmbeddedWindow_StartRenderer2(apiInstance,
                        ref nativeInitParams, ref _eltador, onClose, onRendererErrorInternal,
                        windowHandle, IntPtr.Zero, windowRect.TopLeft.X, windowRect.TopLeft.Y, windowRect.Width,
                        windowRect.Height, ref windowCallbacks));
                }
                else
                {
                    Verify(EltadorEmbeddedWindow_StartRenderer(apiInstance, ref nativeInitParams, ref _eltador,
                        onClose, onRendererErrorInternal,
                        windowHandle, IntPtr.Zero, windowRect.TopLeft.X, windowRect.TopLeft.Y, windowRect.Width,
                        windowRect.Height, ref windowCallbacks));
                }

                // The failure is caught rather than thrown at once so the half-started renderer
                // can be disposed first.
                Exception? initException = null;
                try
                {
                    await initTcs.Task.WaitAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    initException = e;
                }

                if (initException != null)
                {
                    if (IsRunning)
                    {
                        // Skipped if a handled renderer error already zeroed the handle.
                        await DisposeAsync().ConfigureAwait(false);
                    }

                    // A requested cancellation is reported in place of the init error.
                    cancellationToken.ThrowIfCancellationRequested();

                    // Rethrows the original exception and keeps its stack trace.
                    ExceptionDispatchInfo.Capture(initException).Throw();
                }

                if (IsMinimized)
                {
                    // UI thread might be too busy to process minimize (i.e. progress page animation) at the time.
                    // Re-trigger the state for the renderer to pause immediately.
                    IsMinimized = true;
                }
            }
            finally
            {
                // The buffers stay pinned until initialization has succeeded or failed, and they
                // are freed on both paths.
                preInitHandle?.Free();

                if (preInitHandles != null)
                {
                    foreach (var handle in preInitHandles)
                    {
                        handle.Free();
                    }
                }
            }
        }

        /// <summary>
        /// Called from native code; it writes the field directly because the IsFocused setter would
        /// send the change back to the renderer.
        /// </summary>
        private void OnFocusChanged(IntPtr userInfo, bool focus)
        {
            _isFocused = focus;
            IsFocusedChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only the cache is updated, and no event is raised, unlike focus changes.
        /// </summary>
        private void OnMinimizeChanged(IntPtr userInfo, bool minimize)
        {
            _isMinimized = minimize;
        }

        /// <summary>
        /// Waits for the renderer to reach the idle state (not rendering).
        /// If it's already in the idle state or not running, returns immediately.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token to cancel the wait.</param>
        public async Task WaitForRendererIdleAsync(CancellationToken cancellationToken = default)
        {
            var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

            // Only the first waiter registers a native callback; later waiters await the same
            // source.
            var prevTcs = Interlocked.CompareExchange(ref _idleTask, tcs, null);
            if (prevTcs == null)
            {
                EltadorAPI.EltadorCallbackRendererProcessingStatus onRequestIdle = (current, previous, userData) =>
                {
                    if (current == RendererProcessingStateFlags.Idle)
                    {
                        // The callback unregisters itself on the first Idle report, and the slot
                        // is cleared only if it still holds this source, so a newer wait is not
                        // erased.
                        Verify(Eltador_UnregisterRendererProcessingStateCallback(_eltador));
                        Interlocked.CompareExchange(ref _idleTask, null, tcs);
                        tcs.TrySetResult();
                    }
                };
                try
                {
                    Verify(Eltador_SetRendererProcessingStateCallback(_eltador, onRequestIdle));
                }
                catch
                {
                    // No callback will complete this wait, so later waiters must not share it.
                    Interlocked.CompareExchange(ref _idleTask, null, tcs);
                    throw;
                }

                // The field keeps the registered delegate referenced while native code may call
                // it.
                _apiOnRendererProcessingStatusChanged = onRequestIdle;
            }
            else
            {
                tcs = prevTcs;
            }

            // Cancellation ends only this caller's wait; the registration and shared source remain
            // for other waiters.
            await tcs.Task.WaitAsync(cancellationToken);

            GC.KeepAlive(_apiOnRendererProcessingStatusChanged);
        }

        /// <summary>
        /// Waits until the renderer exits or the cancellation token signaled.
        /// </summary>
        /// <returns>'true' if the current renderer exited, 'false' if canceled.</returns>
        public static async Task<bool> WaitForRendererExitAsync(CancellationToken cancellationToken = default)
        {
            // No current manager, or one that is not running, counts as already exited.
            var eltador = _currentManager;
            if (eltador is not {IsRunning: true})
            {
                return true;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            // Wait on a background thread to allow foreground work to continue.

            return await Task.Run(() =>
                                  WaitHandle.WaitAny(
                                      new[] {cancellationToken.WaitHandle, eltador._exitWait}) ==
                                  1)
                             .ConfigureAwait(false);
        }

        /// <summary>
        /// It clears the attached handlers and start-up data after invoking them once, then starts
        /// disposal without awaiting it, because it runs on the native callback thread.
        /// </summary>
        private void OnClose(IntPtr userInfo, int returnCode)
        {
            _apiOnClose?.Invoke(userInfo, returnCode);
            _apiOnClose = null;
            _apiOnRendererError = null;
            _apiStartupParams = null;
            DisposeAsync();
        }

        /// <summary>
        /// Lock object for LazyInitializer, so concurrent DisposeAsync calls create only one
        /// destroy task.
        /// </summary>
        private object _disposeLock = new object();

        private void DestroyRenderer()
        {
            // Make sure our delegates are kept alive until now.
            var delegates = Interlocked.Exchange(ref _nativeDelegates, null);
            if (delegates == null) return; // Already destroyed.

            // Swapping the handle to zero first makes IsRunning false before uninitialization
            // begins.
            try
            {
                var eltador = Interlocked.Exchange(ref _eltador, 0);
                if (eltador != 0)
                {
                    Verify(EltadorEmbeddedWindow_Uninitialize(ref eltador));
                }
            }
            finally
            {
                Interlocked.CompareExchange(ref _currentManager, null, this);
                _exitWait.Set();

                GC.KeepAlive(delegates);
            }
        }

        /// <summary>
        /// This setter allows to change the embedded renderer window bounds size/position directly from the UI.
        /// </summary>
        /// <param name="pixelRect">The position and size of the renderer window</param>
        public void SetWindowRect(PixelRect pixelRect)
        {
            // Width and height are cast to uint for the native call.
            Verify(EltadorEmbeddedWindow_SetWindowRect(
                _eltador, pixelRect.TopLeft.X, pixelRect.TopLeft.Y, (uint)pixelRect.Width,
                (uint)pixelRect.Height));
        }

        public void AttachApiInstance(EltadorInstance eltador)
        {
            if (_eltador == 0)
            {
                throw new InvalidOperationException("No native Eltador object available.");
            }

            // The ref arguments let the instance write its own close and error handlers into this
            // manager.
            eltador.AttachToExistingInstance(_eltador, _apiStartupParams, ref _apiOnClose, ref _apiOnRendererError);
        }

        public ValueTask DisposeAsync()
        {
            // On macOS the renderer is destroyed on the UI thread; elsewhere it is destroyed on
            // the thread pool.
            return new ValueTask(LazyInitializer.EnsureInitialized(ref _destroyTask, ref _disposeLock,
                () => OperatingSystem.IsMacOS()
                    ? Dispatcher.UIThread.InvokeAsync(DestroyRenderer).GetTask()
                    : Task.Run(DestroyRenderer)));
        }

        [DebuggerNonUserCode]
        private static void Verify(EltadorResult result)
        {
            // Every native result other than Ok becomes an InvalidOperationException whose message
            // is the result name.
            if (result != EltadorResult.Ok)
            {
                throw new InvalidOperationException(result.ToString());
            }
        }
    }
}
