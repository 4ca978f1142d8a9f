/*
 * Opens the Veras window once the user is authenticated and serves the requests its communication
 * session sends back: registering the host application, passing the account access token, and
 * sending the current frame either as a single JPEG or as a set of layered maps. The window and
 * its session are created together on the first run and unsubscribed and dropped when the window
 * closes; later runs only activate the existing window. Both image paths share one semaphore, so a
 * capture and its upload never overlap another, and the session wrapper methods complete at once
 * when no session is open.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Eltador.AvaloniaTheme;
using Eltador.Cad;
using Eltador.License;
using Eltador.Localization;
using Eltador.Progress;
using Eltador.RendererHost.Streaming;
using Eltador.RendererHost.Veras;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.Views.Veras;
using SkiaSharp;

namespace Eltador.RendererHost.Commands;

public partial class OpenVerasCommand : AuthenticatedEltadorUiCommand
{
	private const string HostApplicationName = "Eltador";

	private const int ImageCompressionQuality = 100;

	private readonly ICommandState _commandState;

	private readonly Func<VerasWindow> _verasWindowFactory;

	private readonly Func<IProgressInfo> _progressInfoFactory;

	private readonly IRendererProgressOverlay _progressOverlay;

	private readonly IVerasLayeredImageProvider _verasLayeredImageProvider;

	private readonly IRendererStreamingProvider _rendererStreamingProvider;

	private readonly IVersionReader _versionReader;

	private readonly Accounts.Services.IChaosAccountManager _accountManager;

	private readonly ICadEnvironment _cadEnvironment;

	private readonly License.IFingerprintProvider _fingerprintProvider;

	/// <summary>
	/// Non-null from the first authenticated run until the window's Closed event; whether it is set
	/// decides if a run creates a window or only activates it.
	/// </summary>
	private VerasWindow? _verasWindow;

	/// <summary>
	/// Taken from the window right after it is shown and released together with it in
	/// OnVerasWindowClosed.
	/// </summary>
	private IVerasCommunicationSession? _verasCommunicationSession;

	private bool _authenticationRefreshEnabled;

	private bool _imageRefreshEnabled;

	/// <summary>
	/// True while an image capture and upload hold the semaphore; reset in each finally block.
	/// </summary>
	private bool _imageUpdatePending;

	/// <summary>
	/// With an initial count of one it lets only one of UpdateImageAsync or UpdateLayeredImageAsync
	/// run at a time; a second request waits asynchronously for the release.
	/// </summary>
	private readonly SemaphoreSlim _imageUpdateSemaphore = new SemaphoreSlim(1);

	public OpenVerasCommand(Visual owner, Func<IEltadorUiCommand, ICommandState> commandStateFactory, Func<VerasWindow> verasWindowFactory, Func<IProgressInfo> progressInfoFactory, IRendererProgressOverlay progressOverlay, IVerasLayeredImageProvider verasLayeredImageProvider, IRendererStreamingProvider rendererStreamingProvider, IVersionReader versionReader, ILogger logger, IAutoQaPerformanceLogger performanceLogger, Accounts.Services.IChaosAccountManager accountManager, ICadEnvironment cadEnvironment, License.IFingerprintProvider fingerprintProvider)
		: base(owner, logger, performanceLogger, accountManager)
	{
		// Availability combines renderer, document, API capture and Veras license requirements
		// with locks for VR, AssetLibrary mode, site-context editing and disabled generative AI;
		// CommandStateChanged reruns OnSetAvailability.
		_commandState = commandStateFactory(this).RequiresRenderer(true).RequiresRendererDocument(true).RequiresApiCaptureState(true)
			.RequiresLicense((ILicenseLogic license) => license.IsFeatureVerasAvailable)
			.IsLockedInVR(true)
			.IsLockedInGuiModes(GuiMode.AssetLibrary)
			.IsLockedWhileEditingSiteContext(true)
			.IsLockedWhenChaosGenAiIsDisabled(true);
		_commandState.CommandStateChanged += OnSetAvailability;
		_verasWindowFactory = verasWindowFactory;
		_progressInfoFactory = progressInfoFactory;
		_progressOverlay = progressOverlay;
		_verasLayeredImageProvider = verasLayeredImageProvider;
		_rendererStreamingProvider = rendererStreamingProvider;
		_versionReader = versionReader;
		_accountManager = accountManager;
		_cadEnvironment = cadEnvironment;
		_fingerprintProvider = fingerprintProvider;
		// The last argument is the action that removes the built handler from AccessTokenChanged,
		// handed to WeakEventHandler.Build.
		_accountManager.AccessTokenChanged += WeakEventHandler.Build<global::Eltador.Accounts.Services.AccessTokenChangedEventArgs>(OnAccessTokenChanged, this, delegate(EventHandler<global::Eltador.Accounts.Services.AccessTokenChangedEventArgs> eventHandler)
		{
			_accountManager.AccessTokenChanged -= eventHandler;
		});
		// Availability is not computed here, so IsEnabled keeps the base default of true until the
		// first CommandStateChanged.
		base.Title = global::Eltador.Localization.Commands.Veras_Title;
		base.ToolTip = global::Eltador.Localization.Commands.Veras_HelpText;
	}

	private void OnSetAvailability(object sender, EventArgs eventArgs)
	{
		base.IsEnabled = _commandState.IsEnabled;
		base.ToolTip = _commandState.ToolTip ?? global::Eltador.Localization.Commands.Veras_HelpText;
	}

	protected override async Task OnExecuteAsync(object parameter)
	{
		// Checked again at run time before authentication; any exception it throws goes to the
		// base error handling.
		_commandState.VerifyCanExecute();
		// When authentication does not succeed the run ends without opening a window or raising an
		// error.
		if (!(await EnsureAuthenticatedAsync()))
		{
			return;
		}
		if (_verasWindow == null)
		{
			EltadorWindow? window = EltadorWindow.GetWindow(_owner);
			_verasWindow = _verasWindowFactory();
			_verasWindow.Opened += OnVerasWindowOpened;
			_verasWindow.Closed += OnVerasWindowClosed;
			_verasWindow.Activated += OnVerasWindowActivated;
			_verasWindow.Show(window);
			// The session is read only after Show, and its four request events are wired here so
			// the window can ask for registration, a token and images.
			_verasCommunicationSession = _verasWindow.Session;
			_verasCommunicationSession.RegisterAppRequested += OnRegisterAppRequested;
			_verasCommunicationSession.AuthenticationRequested += OnAuthenticationRequested;
			_verasCommunicationSession.ImageRequested += OnImageRequested;
			_verasCommunicationSession.ImageWithLayersRequested += OnImageWithLayersRequested;
		}
		// Runs on every authenticated call, so a repeated run brings the existing window to the
		// front.
		_verasWindow.Activate();
	}

	private void OnVerasWindowOpened(object sender, EventArgs eventArgs)
	{
		base.IsActive = true;
	}

	/// <summary>
	/// Undoes all wiring from OnExecuteAsync and nulls both references so the next run builds a new
	/// window and session; the null checks make a repeated Closed harmless.
	/// </summary>
	private void OnVerasWindowClosed(object sender, EventArgs eventArgs)
	{
		base.IsActive = false;
		_authenticationRefreshEnabled = false;
		_imageRefreshEnabled = false;
		if (_verasWindow != null)
		{
			_verasWindow.Opened -= OnVerasWindowOpened;
			_verasWindow.Closed -= OnVerasWindowClosed;
			_verasWindow.Activated -= OnVerasWindowActivated;
			_verasWindow = null;
		}
		if (_verasCommunicationSession != null)
		{
			_verasCommunicationSession.RegisterAppRequested -= OnRegisterAppRequested;
			_verasCommunicationSession.AuthenticationRequested -= OnAuthenticationRequested;
			_verasCommunicationSession.ImageRequested -= OnImageRequested;
			_verasCommunicationSession.ImageWithLayersRequested -= OnImageWithLayersRequested;
			_verasCommunicationSession = null;
		}
	}

	private Task RegisterAppAsync()
	{
		// The fingerprint bytes are sent Base64-encoded, the host name comes from the CAD
		// environment, and the app name is fixed.
		VerasRegisterAppRequest registerAppRequest = new VerasRegisterAppRequest
		{
			AppName = "Eltador",
			AppVersion = _versionReader.ProductVersion.ToString(),
			Fingerprint = Convert.ToBase64String(_fingerprintProvider.GetFingerprint()),
			HostName = _cadEnvironment.HostBrandName,
			UseSystemAccess = false
		};
		return RegisterAppAsync(registerAppRequest);
	}

	private Task RegisterAppAsync(VerasRegisterAppRequest registerAppRequest)
	{
		// With no open session this returns a completed task, so callers can await it without
		// checking; the other session wrappers follow the same rule.
		return _verasCommunicationSession?.RegisterAppAsync(registerAppRequest) ?? Task.CompletedTask;
	}

	private Task UpdateAuthenticationAsync()
	{
		VerasAuthenticationRequest authenticationRequest = new VerasAuthenticationRequest
		{
			AccessToken = _accountManager.AccessToken
		};
		return UpdateAuthenticationAsync(authenticationRequest);
	}

	private Task UpdateAuthenticationAsync(VerasAuthenticationRequest authenticationRequest)
	{
		return _verasCommunicationSession?.UpdateAuthenticationAsync(authenticationRequest) ?? Task.CompletedTask;
	}

	/// <summary>
	/// Captures one renderer frame, encodes it as JPEG at quality 100 and sends it Base64-encoded,
	/// carrying over the request's callback action and force-refresh flag when a request is given.
	/// A failed encode cancels the image in the session instead of sending nothing.
	/// </summary>
	private async Task UpdateImageAsync(VerasImageRequest? imageRequest = null)
	{
		// Acquired before the pending flag is set and released in finally, so the lock is freed
		// and the flag reset even when capture or upload throws.
		await _imageUpdateSemaphore.WaitAsync();
		_imageUpdatePending = true;
		try
		{
			SKBitmap? frameBitmap = await _rendererStreamingProvider.CaptureSingleFrameAsync();
			using (frameBitmap)
			{
				using SKData? encodedData = frameBitmap.Encode(SKEncodedImageFormat.Jpeg, 100);
				if (encodedData == null)
				{
					await CancelImageAsync();
					return;
				}
				VerasUpdateImageRequest updateImageRequest = new VerasUpdateImageRequest
				{
					Image = Convert.ToBase64String(encodedData.ToArray()),
					CallbackAction = imageRequest?.CallbackAction,
					ForceRefresh = imageRequest?.ForceRefresh
				};
				await UpdateImageAsync(updateImageRequest);
			}
		}
		finally
		{
			_imageUpdatePending = false;
			_imageUpdateSemaphore.Release();
		}
	}

	/// <summary>
	/// Same locking as UpdateImageAsync, but sends six layered maps, each Base64-encoded. A
	/// cancelled capture cancels the image in the session; any other failure is reported to the
	/// session with its message and then rethrown.
	/// </summary>
	private async Task UpdateLayeredImageAsync(VerasImageRequest? imageRequest = null)
	{
		await _imageUpdateSemaphore.WaitAsync();
		_imageUpdatePending = true;
		try
		{
			VerasLayeredImage layeredImage = await CaptureLayeredImageAsync();
			VerasUpdateImageRequest updateImageRequest = new VerasUpdateImageRequest
			{
				Image = Convert.ToBase64String(layeredImage.ColorMap),
				EdgeMap = Convert.ToBase64String(layeredImage.EdgeMap),
				DepthMap = Convert.ToBase64String(layeredImage.DepthMap),
				AlphaMap = Convert.ToBase64String(layeredImage.AlphaMap),
				ObjectMap = Convert.ToBase64String(layeredImage.ObjectMap),
				MaterialMap = Convert.ToBase64String(layeredImage.MaterialMap),
				CallbackAction = imageRequest?.CallbackAction,
				ForceRefresh = imageRequest?.ForceRefresh
			};
			await UpdateImageAsync(updateImageRequest);
		}
		catch (OperationCanceledException)
		{
			await CancelImageAsync();
		}
		catch (Exception exception)
		{
			await NotifyErrorAsync(exception.Message);
			throw;
		}
		finally
		{
			_imageUpdatePending = false;
			_imageUpdateSemaphore.Release();
		}
	}

	private Task UpdateImageAsync(VerasUpdateImageRequest updateImageRequest)
	{
		return _verasCommunicationSession?.UpdateImageAsync(updateImageRequest) ?? Task.CompletedTask;
	}

	private Task CancelImageAsync()
	{
		return _verasCommunicationSession?.CancelImageAsync() ?? Task.CompletedTask;
	}

	private Task NotifyErrorAsync(string errorMessage)
	{
		return _verasCommunicationSession?.NotifyErrorAsync(errorMessage) ?? Task.CompletedTask;
	}

	/// <summary>
	/// Shows a progress overlay starting at zero while the layered capture runs; the progress is
	/// completed and the Veras window activated again whether the capture succeeds, fails or is
	/// cancelled.
	/// </summary>
	private async Task<VerasLayeredImage> CaptureLayeredImageAsync()
	{
		IProgressInfo progressInfo = _progressInfoFactory();
		progressInfo.SetProgress(0, global::Eltador.Localization.Veras.Rendering_Progress_Title);
		_progressOverlay.ShowProgress(progressInfo);
		try
		{
			return await _verasLayeredImageProvider.CaptureLayeredImageAsync(progressInfo);
		}
		finally
		{
			progressInfo.Complete();
			_verasWindow?.Activate();
		}
	}
}
