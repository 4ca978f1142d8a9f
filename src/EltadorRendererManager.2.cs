/*
 * Runs one embedded native renderer at a time and tracks its lifetime. StartRendererAsync claims a
 * static slot, then StartAsync turns the init parameters into pinned native memory, starts the
 * renderer inside a host window and waits for its initialized callback. The native handle _eltador
 * is shared by the property setters, the wait methods and teardown. A close from the renderer
 * (OnClose) and an explicit DisposeAsync both lead to DestroyRenderer, which uninitializes the
 * handle, frees the slot and signals _exitWait.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Threading;
using Eltador.FeatureFlags;
using Eltador.RendererApi;
using EltadorNativeWindowApi = Eltador.RendererApi.EltadorNativeWindowApi;

namespace Eltador.RendererHost;

public class EltadorRendererManager : IAsyncDisposable
{
	/// <summary>
	/// Values come from a shared counter, so the first manager created gets 1 and later ones count
	/// upward.
	/// </summary>
	public int Id { get; } = Interlocked.Increment(ref s_nextId);

	/// <summary>
	/// Holds the manager that owns the renderer; a non-null value makes any further start fail.
	/// </summary>
	private static EltadorRendererManager? s_currentManager;
	private static int s_nextId;
	/// <summary>
	/// Keeps the delegates given to native code reachable until DestroyRenderer takes them, so
	/// native callbacks never target collected delegates.
	/// </summary>
	private static object? _nativeDelegates;

	private readonly ManualResetEvent _exitWait = new ManualResetEvent(false);

	/// <summary>
	/// Zero means no renderer. It is cleared by teardown and by a handled renderer error.
	/// </summary>
	private nint _eltador;
	private Task? _destroyTask;

	/// <summary>
	/// These three are filled through the refs passed in AttachApiInstance and are cleared in
	/// OnClose.
	/// </summary>
	private StartupParameters? _apiStartupParams;
	private EltadorAPI.EltadorCallbackOnCloseExt? _apiOnClose;
	private EltadorAPI.EltadorCallbackProcRendererErrorExt? _apiOnRendererError;

	private bool _isFocused;
	private bool _isMinimized;

	private object _disposeLock = new object();

	public bool IsRunning => (nuint)_eltador > 0;

	public nint WindowHandle
	{
		get
		{
			// Yields 0 when the native query fails, including when no renderer is running.
			return EltadorNativeWindowApi.EltadorEmbeddedWindow_GetNativeWindowHandle(_eltador,
				out nint windowHandle) == EltadorResult.Success
				? windowHandle
				: 0;
		}
	}

	public bool IsFocused
	{
		get => _isFocused;
		// If Verify throws, the cached value stays unchanged.
		set
		{
			Verify(EltadorNativeWindowApi.EltadorEmbeddedWindow_TriggerFocusChanged(_eltador, value));
			_isFocused = value;
		}
	}

	public bool IsMinimized
	{
		get => _isMinimized;
		set
		{
			// When no renderer is running only the field is stored; StartAsync pushes the stored
			// value to the renderer once it is up.
			if (IsRunning)
			{
				Verify(
					EltadorNativeWindowApi.EltadorEmbeddedWindow_TriggerMinimizeChanged(_eltador, value));
			}

			_isMinimized = value;
		}
	}

	public static async Task<EltadorRendererManager> StartRendererAsync(IFeatureFlagProvider featureFlagProvider,
		nint apiInstance, nint windowHandle, PixelRect windowRect,
		EltadorNativeWindowApi.EltadorEmbeddedWindowInitParams initParams,
		EltadorAPI.EltadorCallbackOnCloseExt onClose,
		EltadorAPI.EltadorCallbackProcRendererErrorExt? onRendererError = null,
		EltadorNativeWindowApi.EltadorEmbeddedWindowCallbacks windowCallbacks = default,
		CancellationToken cancellationToken = default)
	{
		var instance = new EltadorRendererManager();

		// Atomically claims the slot, so only one of two concurrent starts proceeds.
		var current = Interlocked.CompareExchange(ref s_currentManager, instance, null);
		if (current != null)
		{
			throw new InvalidOperationException($"Eltador instance #{current.Id} is already running.");
		}

		try
		{
			Dispatcher.UIThread.VerifyAccess();
			await instance.StartAsync(featureFlagProvider, apiInstance, windowHandle, windowRect, initParams, onClose, onRendererError, windowCallbacks, cancellationToken)
				.ConfigureAwait(false);
		}
		catch
		{
			// DestroyRenderer does nothing if startup failed before the delegates were stored, so
			// the slot is also released here, but only if it still points at this instance.
			await instance.DisposeAsync().ConfigureAwait(false);
			Interlocked.CompareExchange(ref s_currentManager, null, instance);
			throw;
		}

		return instance;
	}

	private async Task StartAsync(IFeatureFlagProvider featureFlagProvider,
		nint apiInstance, nint windowHandle, PixelRect windowRect,
		EltadorNativeWindowApi.EltadorEmbeddedWindowInitParams initParams,
		EltadorAPI.EltadorCallbackOnCloseExt onClose,
		EltadorAPI.EltadorCallbackProcRendererErrorExt? onRendererError,
		EltadorNativeWindowApi.EltadorEmbeddedWindowCallbacks windowCallbacks,
		CancellationToken cancellationToken)
	{
		// The caller's close delegate is invoked first, then this manager's OnClose.
		onClose += OnClose;

		// Prefers a handler set by an attached API instance, then the caller's handler, and
		// otherwise counts the error as handled. A handled error zeroes the handle, so IsRunning
		// turns false.
		EltadorAPI.EltadorCallbackProcRendererErrorExt onRendererErrorWrapper = (info, e) =>
		{
			var handled = true;
			
			if (this._apiOnRendererError != null)
			{
				handled = this._apiOnRendererError(info, e);
			}
			else if (onRendererError != null)
			{
				handled = onRendererError(info!, e);
			}

			if (handled)
			{
				this._eltador = 0;
			}

			return handled;
		};

		// Continuations run asynchronously so the await below does not resume on the native thread
		// that raised OnInitialized.
		var initTcs = new TaskCompletionSource<EltadorResult>(TaskCreationOptions.RunContinuationsAsynchronously);
		windowCallbacks.OnInitialized += (_, r) =>
		{
			if (r == EltadorResult.Success) initTcs.SetResult(r);
			else initTcs.SetException(new EltadorInitializationException(r,
				"Failed to start rendering into embedded window. More information is available in the renderer logs."));
		};
		windowCallbacks.OnMinimizeChange += OnMinimizeChanged;
		windowCallbacks.OnFocusChange += OnFocusChanged;

		// Convert to struct
		var preInitCommandsPtrs = initParams.PreInitCommands?.Any() == true
			? initParams.PreInitCommands
				.Select(s => GCHandle.Alloc(Encoding.UTF8.GetBytes(s + '\0'), GCHandleType.Pinned))
				.ToArray()
			: null;
		// Each command becomes a pinned, null-terminated UTF-8 byte array, and the array of their
		// addresses is pinned too. For example, two commands give two pinned buffers plus one
		// pinned two-element pointer array. An empty list gives a zero pointer and a count of 0.
		var preInitCommandsPtr =
			preInitCommandsPtrs != null
				? GCHandle.Alloc(preInitCommandsPtrs.Select(h => h.AddrOfPinnedObject()).ToArray(),
					GCHandleType.Pinned)
				: (GCHandle?)null;

		var initParamsStruct = new EltadorNativeWindowApi.EltadorEmbeddedWindowInitParams_Native
		{
			EnableRpc = initParams.EnableRpc,
			IsStandalone = initParams.IsStandalone,
			EnableVideoPathEditor = initParams.EnableVideoPathEditor,
			HostApplication = initParams.HostApplication,
			WorkingDirectory = initParams.WorkingDirectory,
			PreInitCommands = preInitCommandsPtr?.AddrOfPinnedObject() ?? IntPtr.Zero,
			PreInitCommandsCount = initParams.PreInitCommands?.Length ?? 0
		};

		// Managed copy of the settings, later handed to AttachApiInstance.
		_apiStartupParams = new StartupParameters
		{
			EnableRpc = initParams.EnableRpc,
			SetWorkingDirectory = initParams.WorkingDirectory != null,
			Standalone = initParams.IsStandalone,
			PreInitCommands = initParams.PreInitCommands?.ToList()
		};

		try
		{
			// Stored before the native start so the delegates stay alive, and so that
			// DestroyRenderer does real work for this start.
			_nativeDelegates = (onClose, onRendererErrorWrapper, windowCallbacks);
			_exitWait.Reset();
			// Uses the second start entry point on Windows or when the flag is on; otherwise uses
			// the first.
			if (OperatingSystem.IsWindows() || featureFlagProvider.NewWindowEmbedding.IsEnabled)
			{
				Verify(EltadorNativeWindowApi.EltadorEmbeddedWindow_StartRenderer2(apiInstance, ref initParamsStruct,
					ref this._eltador, onClose, onRendererErrorWrapper, windowHandle, IntPtr.Zero, windowRect.TopLeft.X,
					windowRect.TopLeft.Y, windowRect.Width, windowRect.Height, ref windowCallbacks));
			}
			else
			{
				Verify(EltadorNativeWindowApi.EltadorEmbeddedWindow_StartRenderer(apiInstance, ref initParamsStruct,
					ref this._eltador, onClose, onRendererErrorWrapper, windowHandle, IntPtr.Zero, windowRect.TopLeft.X,
					windowRect.TopLeft.Y, windowRect.Width, windowRect.Height, ref windowCallbacks));
			}

			Exception? exception = null;
			try
			{
				await initTcs.Task.WaitAsync(cancellationToken).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				exception = e;
			}

			if (exception != null)
			{
				// Tears down a renderer that was created but failed to initialize or was
				// cancelled.
				if (IsRunning)
				{
					await DisposeAsync().ConfigureAwait(false);
				}

				// Cancellation takes precedence over the initialization error.
				cancellationToken.ThrowIfCancellationRequested();

				// Rethrow with original stack trace
				ExceptionDispatchInfo.Capture(exception).Throw();
			}

			// Sends a minimize state that was stored before the renderer existed.
			if (IsMinimized)
			{
				IsMinimized = true;
			}
		}
		finally
		{
			// Pinned buffers are released only after initialization has finished or failed, never
			// while the start call may still read them.
			preInitCommandsPtr?.Free();
			if (preInitCommandsPtrs != null)
			{
				foreach (var ptr in preInitCommandsPtrs)
				{
					ptr.Free();
				}
			}
		}
	}

	private void OnFocusChanged(nint userInfo, bool focus)
	{
		_isFocused = focus;
	}

	private void OnMinimizeChanged(nint userInfo, bool minimize)
	{
		_isMinimized = minimize;
	}

	public void WaitForRendererIdle()
	{
		Verify(EltadorNativeApi.Eltador_WaitForLoopModeIdle(_eltador));
	}

	public Task WaitForRendererIdleAsync(CancellationToken cancellationToken = default)
	{
		// The blocking native wait runs on the thread pool; cancellation only stops the caller
		// waiting and does not end the native call.
		return Task.Run(WaitForRendererIdle, cancellationToken).WaitAsync(cancellationToken);
	}

	public static async Task<bool> WaitForRendererExitAsync(CancellationToken cancellationToken = default)
	{
		var eltador = s_currentManager;
		// No current manager, or one without a renderer, counts as already exited.
		if (eltador?.IsRunning != true)
		{
			return true;
		}

		if (cancellationToken.IsCancellationRequested)
		{
			return false;
		}

		// WaitAny returns 0 when the token fires and 1 when the exit event is set, so true means
		// the renderer exited.
		var signalled = await Task
			.Run(() => WaitHandle.WaitAny([cancellationToken.WaitHandle, eltador._exitWait]))
			.ConfigureAwait(false);
		return signalled != 0;
	}

	private void OnClose(nint userInfo, int returnCode)
	{
		// Forwards to the attached handler and clears the attached state before starting disposal
		// without awaiting it.
		_apiOnClose?.Invoke(userInfo, returnCode);
		_apiOnClose = null;
		_apiOnRendererError = null;
		_apiStartupParams = null;
		// This might be called from the native renderer main thread, so use this to avoid a deadlock while already in a native call
		DisposeAsync();
	}

	private void DestroyRenderer()
	{
		// Taking the delegates atomically ensures that only the first call tears down.
		var delegates = Interlocked.Exchange(ref _nativeDelegates, null);
		if (delegates == null)
		{
			return;
		}
		
		try
		{
			// The handle is zeroed before the native uninitialize, so IsRunning is already false
			// during teardown.
			var eltador = Interlocked.Exchange(ref this._eltador, 0);
			if (eltador != 0)
			{
				Verify(EltadorNativeWindowApi.EltadorEmbeddedWindow_Uninitialize(ref eltador));
			}
		}
		finally
		{
			// Frees the slot only if this instance still holds it, and releases waiters even when
			// the native call fails.
			Interlocked.CompareExchange(ref s_currentManager, null, this);

			_exitWait.Set();
			GC.KeepAlive(delegates);
		}
	}

	public void SetWindowRect(PixelRect pixelRect)
	{
		// Width and height are passed to native code as unsigned values.
		Verify(EltadorNativeWindowApi.EltadorEmbeddedWindow_SetWindowRect(_eltador,
			pixelRect.TopLeft.X, pixelRect.TopLeft.Y, (uint)pixelRect.Width, (uint)pixelRect.Height));
	}

	public void AttachApiInstance(EltadorInstance eltador)
	{
		if (_eltador == 0)
		{
			throw new InvalidOperationException("No native Eltador object available.");
		}

		// Passes the callback fields by ref so the API instance can install its own close and
		// error handlers.
		eltador.AttachToExistingInstance(_eltador, _apiStartupParams!, ref _apiOnClose, ref _apiOnRendererError);
	}

	public ValueTask DisposeAsync()
	{
		// The lock ensures a single teardown task; every later call returns that same task.
		return new(LazyInitializer.EnsureInitialized(ref _destroyTask, ref _disposeLock,
			()
				// MacOS only: For window handle grabbing we need to access the NSWindow which is on the (Avalonia) UI thread
				=> OperatingSystem.IsMacOS()
					? Dispatcher.UIThread.InvokeAsync(DestroyRenderer).GetTask()
					// Otherwise run on ThreadPool to avoid having the renderer exit handling blocking the calling thread
					: Task.Run(DestroyRenderer)));
	}

	[DebuggerNonUserCode]
	private static void Verify(EltadorResult result)
	{
		if (result != EltadorResult.Success)
		{
			// The message is the name of the failing result.
			throw new InvalidOperationException($"{result}");
		}
	}

}
