/*
 * Hosts the embedded real-time renderer in an Avalonia window and drives its life cycle.
 * ConnectToCadAndRendererAsync first obtains a license session. It then starts the renderer and
 * the CAD rendering session in parallel and waits for the renderer to become idle. Only then does
 * it hide the loading panel and wire the context-menu, bounding-box and Win32 hooks. Each mode
 * change from the shared application state rebuilds the left and bottom panels inside a per-mode
 * lifetime scope, and keys from the window and from the renderer both end in HandleKeyDown. Toasts
 * wait in a queue until the window is focused and recently used, and closing runs save prompts
 * before disposing the renderer.
 */
using Autofac;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Notifications;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Primitives.PopupPositioning;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using Avalonia.Rendering;
using Avalonia.Styling;
using Avalonia.Threading;
using Chaos.Diagnostics;
using Chaos.Eris.Avalonia;
using Chaos.NotificationManager;
using Chaos.NotificationManager.Adapter.Dto;
using Chaos.NotificationManager.Client;
using Chaos.NotificationManager.Shared;
using Eltador.AvaloniaTheme;
using Eltador.AvaloniaTheme.WindowsInterop;
using Eltador.Accounts.Services;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Common;
using Eltador.Common.Modern.CustomAttributes;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.FeatureFlags;
using Eltador.FileSystem;
using Eltador.Gui.WindowManagement;
using Eltador.License.Services;
using Eltador.Localization;
using Eltador.Progress;
using Eltador.RendererApi;
using Eltador.RendererHost.ApplicationState;
using Eltador.RendererHost.Commands;
using Eltador.RendererHost.Feedback;
using Eltador.RendererHost.RendererState;
using Eltador.SceneModel;
using Eltador.Versioning;
using Eltador.Views;
using Eltador.Views.Help;
using Eltador.Views.Licensing;
using Eltador.Views.ProductPrompts;
using Eltador.Views.RendererInput;
using Eltador.Views.Settings.Visual;
using Eltador.Views.SiteContext;
using Eltador.ViewModels;
using Eltador.ViewModels.Assets;
using Eltador.ViewModels.Bim;
using Eltador.ViewModels.Collaboration;
using Eltador.ViewModels.Licensing;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.Renderer.Help;
using Eltador.ViewModels.RendererAssetLibrary;
using Eltador.ViewModels.ViewManagement;
using GlmSharp;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using NotificationPoint = Chaos.NotificationManager.Adapter.Dto.Point;
using OperatingSystem = System.OperatingSystem;
using NotificationTheme = Chaos.NotificationManager.Adapter.Dto.Theme;

namespace Eltador.RendererHost
{
   
    [LicenseRequired(ManualRegistration = true)]
    public partial class RendererWindow : EltadorStoredStateWindow, IWeakSubscriptionLifetime, IRendererWindow
    {
        private static readonly TimeSpan EltadorStartupTimeout = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Static, so every window instance in the process shares the toolbar's expanded state, and
        /// it survives closing and reopening the window; the constructor seeds the expander from it
        /// and writes every change back.
        /// </summary>
        private static bool _isToolbarExpanded = true;

        /// <summary>
        /// The constructor resolves all readonly service fields once from the current Avalonia
        /// component context, and none of them are replaced afterwards.
        /// </summary>
        private readonly IEltadorApiInstanceProvider _eltadorApiInstanceProvider;
        private readonly IEltadorInstance _eltador;
        private readonly AvaloniaContext.ILifetimeFactoryComponentContext _avaloniaComponentContext;
        private readonly IGuiApplicationState _applicationState;
        private readonly IApiCaptureState _apiCaptureState;
        private readonly MiniMapState _miniMapState;
        private readonly HelpPanelState _helpPanelState;
        private readonly IEltadorCameraProjectionState _cameraProjectionState;
        private readonly Func<HelpPanel> _helpPanelFactory;
        private readonly KeyInputHandler _keyInputHandler;
        private readonly PreInitCommandsCollector _preInitCommandCollector;
        private readonly IEltadorWindowCaptionManager _eltadorWindowCaptionManager;
        private readonly ISetting<CustomIconFile> _customIconSetting;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly ICadEnvironment _cadEnvironment;
        private readonly IDocumentExportMonitor _documentExportMonitor;
        private readonly FavoriteViewNavigationHandler _favoriteViewSelector;
        private readonly ILogger _logger;
        private readonly IEltadorUiCommand _takeScreenshotCommand;
        private readonly RendererResourcesUpdater _rendererResourcesUpdater;
        private readonly IRendererProgressOverlay _rendererProgressOverlay;
        private readonly ISelectionState _selectionState;
        private readonly IShutdownManager _shutdownManager;
        private readonly IRendererRayTracedSunShadowsState _rendererRayTracedSunShadowsState;
        private readonly IRendererRayTracedArtificialLightsState _rendererRayTracedArtificialLightsState;
        private readonly ShellExecutor _shellExecutor;
        private readonly TrialSurveyHandler _trialSurveyHandler;
        private readonly IToastNotificationService _toastNotificationService;
        private readonly TakeScreenshotIntoDocumentCommand _takeScreenshotIntoDocumentCommand;
        private readonly IChaosSessionManager _sessionManager;
        private readonly IChaosAccountManager _accountManager;
        private readonly ILicenseExpirationChecker _licenseExpirationChecker;
        private readonly ManualWindowLicense _windowLicense;
        private readonly IFeatureFlagProvider _featureFlagProvider;
        private readonly ProductPrompter _productPrompter;
        private readonly IChaosNotifications _chaosNotifications;
        /// <summary>
        /// Subscription handle returned by the selection API's context-menu registration; OnClosed
        /// disposes it to end the callback.
        /// </summary>
        private IDisposable? _contextMenuCallbackSubscriptionContext;
        /// <summary>
        /// Lifetime scope of the current GUI mode, tagged with that mode. It is replaced on every
        /// mode change and disposed only after the replacement's panels are built; OnClosed
        /// disposes the last one after the final mode reset.
        /// </summary>
        private ILifetimeScope? _applicationModeLifetimeScope;
        /// <summary>
        /// Model keys whose renderer update already failed, handed to the scene update error
        /// handler. The set is cleared whenever the view model's Scene changes, so it never carries
        /// keys from a previous scene.
        /// </summary>
        private readonly HashSet<object> _knownFailedModelKeys = new();
        /// <summary>
        /// Scene item the context menu acts on. The renderer's context-menu callback sets it, to
        /// null when the click hit no model. When the menu opens with interaction enabled, the
        /// hovered item overwrites it.
        /// </summary>
        private InteractiveSceneItem? _contextMenuItem;
        /// <summary>
        /// Cancellation source for the asset-name lookup of the currently open context menu; only
        /// the lookup that created it clears it back to null.
        /// </summary>
        private CancellationTokenSource? _contextMenuLoadCts;
        /// <summary>
        /// Set in OnClosed before the base close logic runs. Late callbacks (shutdown requests,
        /// export errors, property changes) check it to skip work for a closed window.
        /// </summary>
        private bool _closed;
        /// <summary>
        /// The lock guards the token source of the license check that currently owns the session
        /// attempt and the task of its BeginSessionAsync call. A newer check uses them to cancel
        /// and await the older one.
        /// </summary>
        private readonly Lock _activeLicenseCheckLock = new();
        private Task _beginLicenseSessionTask = Task.CompletedTask;
        private CancellationTokenSource? _activeLicenseCheckCts = null;
        /// <summary>
        /// Token passed to ConnectToCadAndRendererAsync. License retries, the toast display delay
        /// and renderer update continuations reuse it, so they all stop once that operation is
        /// cancelled.
        /// </summary>
        private CancellationToken _windowClosedCancellationToken;
        /// <summary>
        /// Renderer startup task, kept after startup so OnClosing can dispose the manager it
        /// produced; null until ConnectToCadAndRendererAsync runs.
        /// </summary>
        private Task<EltadorRendererManager>? _rendererStartupTask;
        /// <summary>
        /// Hook delegates live in fields so they stay reachable as long as native code holds the
        /// callback pointer. The IntPtr fields hold the hook handles, with zero meaning no hook is
        /// installed.
        /// </summary>
        private User32.HookProcedure? _win32HookDelegate;
        private IntPtr _win32Hook;
        private User32.WinEventProc? _win32OwnerHookDelegate;
        private IntPtr _win32OwnerHook;
        /// <summary>
        /// Kept in a field for the same reason: the renderer holds the bounding-box callback after
        /// registration, and OnClosed drops the reference only when the window closes.
        /// </summary>
        private EltadorAPI.BoundingBoxCallbackProc? _apiOnBoundingBoxCallback;
        private const string DefaultIconPath = "avares://Eltador.AvaloniaTheme/Resources/eltador.ico";
        /// <summary>
        /// Style class name; the loading progress bar's style for this class animates Value from
        /// 0.5 to 1 over 30 seconds.
        /// </summary>
        public const string ProgressConvergingName = "Converging";
        /// <summary>
        /// A toast is shown only if user input was detected within this span. For example, input 90
        /// seconds ago qualifies and input 3 minutes ago does not.
        /// </summary>
        private static readonly TimeSpan ToastDisplayInputTimeout = TimeSpan.FromMinutes(2);
        /// <summary>
        /// Pause after a focus or input change before queued toasts are flushed.
        /// </summary>
        private static readonly TimeSpan ToastDisplayDelay = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Toasts that arrived while CanShowNewToast was false. OnCanShowNewToastChanged flushes
        /// them all at once, in arrival order, and the queue is touched only on the UI thread.
        /// </summary>
        private readonly Queue<ToastReceivedEventArgs> _pendingToasts = new();
        /// <summary>
        /// Estimated moment of the last user input anywhere on the system, derived from the OS idle
        /// time on Windows or from event counters on macOS.
        /// </summary>
        private DateTimeOffset _lastDetectedInputTime;
        /// <summary>
        /// Sum of the macOS mouse-move, key-down and tablet event counters seen at the last check;
        /// a different sum means input happened since then.
        /// </summary>
        [SupportedOSPlatform("macos")]
        private ulong _macEventCount;

        /// <summary>
        /// Milliseconds since system start as a 64-bit value; CheckForSystemInput subtracts the
        /// last-input tick from GetLastInputInfo from it to get the idle time.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetTickCount64")]
        [SupportedOSPlatform("windows")]
        private static extern ulong GetTickCount64();

        /// <summary>
        /// Set once the renderer has started during ConnectToCadAndRendererAsync; null before that.
        /// </summary>
        public EltadorRendererManager? EltadorRendererManager { get; private set; }

        public RendererWindowViewModel ViewModel { get; }

        /// <summary>
        /// Returns the custom icon path when the setting names an existing file, otherwise the
        /// embedded default icon resource.
        /// </summary>
        public string IconPath => TryGetCustomIcon(out string customIconPath) ? customIconPath : DefaultIconPath;

        public event EventHandler? Terminated;

        /// <summary>
        /// CAD rendering session, wrapped on Windows so exports and asset operations unpin the
        /// window. It is reset to null when the connect token is cancelled, which makes the next
        /// license retry reconnect fully.
        /// </summary>
        public ICadRenderingSession? RenderingSession { get; private set; }

        /// <summary>
        /// Marked obsolete as an error so code cannot call this constructor directly, while the
        /// container can still invoke it through reflection. Every dependency comes from
        /// AvaloniaContext.Current, so that context must be set before the window is resolved.
        /// </summary>
        [Obsolete("Do not construct this object directly. Resolve it from an AutoFac container instead.", true)]
        public RendererWindow()
            : base(AvaloniaContext.Current.Resolve<WindowStateStore>())
        {
            // HandleKeyDown already uses Escape to stop a capture or leave the mode, so Escape
            // must not also close the window.
            CloseOnEscape = false;
            _avaloniaComponentContext = AvaloniaContext.Current;
            AvaloniaContext.Current.Resolve(out _logger);
            AvaloniaContext.Current.Resolve(out _eltadorApiInstanceProvider);
            AvaloniaContext.Current.Resolve(out _eltador);
            AvaloniaContext.Current.Resolve(out _sessionManager);
            AvaloniaContext.Current.Resolve(out _accountManager);
            AvaloniaContext.Current.Resolve(out _licenseExpirationChecker);
            AvaloniaContext.Current.Resolve(out _windowLicense);
            {
                // Subscribed through a weak handler tied to this window, with the removal action
                // supplied for when the handler is detached.
                IChaosAccountManager chaosAccountManager = AvaloniaContext.Current.Resolve<IChaosAccountManager>();
                chaosAccountManager.StateChanged += WeakEventHandler.Build<AccountStateChangedEventArgs>(OnAccountStateChanged, this,
                    h => chaosAccountManager.StateChanged -= h);
            }
            AvaloniaContext.Current.Resolve(out _featureFlagProvider);
            AvaloniaContext.Current.Resolve(out _applicationState);
            // Every GUI mode change rebuilds the mode lifetime scope and the side panels.
            _applicationState.GuiModeChanged += WeakEventHandler.Build<GuiModeChangedEventArgs>(ApplicationModeState_OnGuiModeChanged, this,
                h => _applicationState.GuiModeChanged -= h);
            AvaloniaContext.Current.Resolve(out _apiCaptureState);
            AvaloniaContext.Current.Resolve(out _takeScreenshotIntoDocumentCommand);
            AvaloniaContext.Current.Resolve(out _miniMapState);
            AvaloniaContext.Current.Resolve(out _helpPanelFactory);
            AvaloniaContext.Current.Resolve(out _helpPanelState);
            // Toggling the help panel state, from the H key or elsewhere, shows or clears the
            // right panel.
            PropertyChangedWeakEventManager.AddHandler(_helpPanelState, HelpPanelState_OnIsExpandedChanged,
                this, nameof(HelpPanelState.IsExpanded));
            AvaloniaContext.Current.Resolve(out _cameraProjectionState);
            AvaloniaContext.Current.Resolve(out _keyInputHandler);
            AvaloniaContext.Current.Resolve(out _preInitCommandCollector);
            AvaloniaContext.Current.Resolve(out _eltadorWindowCaptionManager);
            PropertyChangedWeakEventManager.AddHandler(_eltadorWindowCaptionManager, EltadorWindowCaptionManager_BrandedCaptionChanged,
                this, nameof(IEltadorWindowCaptionManager.BrandedCaption));
            AvaloniaContext.Current.Resolve(out _fileSystemProvider);
            AvaloniaContext.Current.Resolve(out _settingsDataProvider);
            AvaloniaContext.Current.Resolve(out _cadEnvironment);
            AvaloniaContext.Current.Resolve(out _documentExportMonitor);
            AvaloniaContext.Current.Resolve(out _favoriteViewSelector);
            AvaloniaContext.Current.Resolve(out _rendererProgressOverlay);
            AvaloniaContext.Current.Resolve(out _rendererResourcesUpdater);
            AvaloniaContext.Current.Resolve(out _selectionState);
            AvaloniaContext.Current.Resolve(out _shutdownManager);
            AvaloniaContext.Current.Resolve(out _shellExecutor);
            AvaloniaContext.Current.Resolve(out _trialSurveyHandler);
            AvaloniaContext.Current.Resolve(out _toastNotificationService);
            AvaloniaContext.Current.Resolve(out _chaosNotifications);
            AvaloniaContext.Current.Resolve(out _rendererRayTracedSunShadowsState);
            // Both ray-traced states report when they become unavailable, and their handlers then
            // show an out-of-memory dialog.
            PropertyChangedWeakEventManager.AddHandler(_rendererRayTracedSunShadowsState, OnRendererRayTracedSunShadowsIsAvailableChanged, this, nameof(IRendererRayTracedSunShadowsState.IsAvailable));
            AvaloniaContext.Current.Resolve(out _rendererRayTracedArtificialLightsState);
            PropertyChangedWeakEventManager.AddHandler(_rendererRayTracedArtificialLightsState, OnRendererRayTracedArtificialLightsIsAvailableChanged, this, nameof(IRendererRayTracedArtificialLightsState.IsAvailable));
            _takeScreenshotCommand = AvaloniaContext.Current.Resolve<Commands.TakeScreenshotCommand>(TypedParameter.From<Visual>(this));

            // The view model becomes the DataContext for bindings; the LoadingPanel gets its own
            // DataContext below, replacing the x:Null set in markup.
            DataContext = ViewModel = AvaloniaContext.Current.Resolve<RendererWindowViewModel>();
            // Static event, subscribed here and removed at the end of ConnectToCadAndRendererAsync
            // and again in OnClosed. This window therefore routes update errors only while it is
            // connecting.
            EltadorScene.MainSceneRendererUpdateStarting += OnRendererUpdateStarting;
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;

            InitializeComponent();

            // Needs the toolbar's command, so it can only be resolved after InitializeComponent
            // has created the Toolbar.
            _productPrompter = AvaloniaContext.Current.Resolve<ProductPrompter>(TypedParameter.From<IRendererWindow>(this), TypedParameter.From<IEltadorUiCommand>(Toolbar.OpenVerasCommand));

            Toolbar.ExpanderButton.IsChecked = _isToolbarExpanded;
            // Writes every expander change back to the static field; a null (indeterminate) check
            // state counts as collapsed.
            Toolbar.ExpanderButton.GetObservable(ToggleButton.IsCheckedProperty).Subscribe(b => _isToolbarExpanded = b ?? false);
            LoadingPanel.DataContext = AvaloniaContext.Current.Resolve<LoadingPanelViewModel>();

            // Keys reported by the input handler arrive here as well as through OnKeyDown; both
            // paths end in HandleKeyDown.
            _keyInputHandler.KeyDown += KeyInputHandler_OnKeyDownAsync;

            Title = _eltadorWindowCaptionManager.BrandedCaption;

            ObservableSettingsData observableSettingData = AvaloniaContext.Current.Resolve<ISettingsDataProvider>().CurrentSettingsData;
            _customIconSetting = observableSettingData.GetSetting<CustomIconFile>();
            // Loaded now and again each time the Value of the custom icon setting changes.
            LoadIcon();
            PropertyChangedWeakEventManager.AddHandler(_customIconSetting, OnCustomIconSettingChanged,
                this, nameof(SingleValueObject<string>.Value));

            // On a shutdown request the window closes, waiting first for a visible progress
            // overlay.
            _shutdownManager.ShutdownRequested += WeakEventHandler.Build<EventArgs>(OnShutdownRequested, this, 
                h => _shutdownManager.ShutdownRequested -= h);

            // Strong subscription, removed in OnClosed; it reacts to the screenshot hotkey and
            // keep-topmost settings.
            _settingsDataProvider.CurrentSettingsData.SettingChanged += SettingsData_SettingChanged;
            // Applies the stored screenshot hotkey before the window is shown.
            UpdateHotkeys();
        }

        /// <summary>
        /// Creates the routed commands referenced from markup before any window exists. Only
        /// ToggleViewManagement gets a fixed gesture (F); UpdateHotkeys assigns the screenshot
        /// gesture from settings later.
        /// </summary>
        static RendererWindow()
        {
            ToggleViewManagementCommand = new RoutedCommand("ViewManagement", new KeyGesture(Key.F));
            TakeScreenshotCommand = new RoutedCommand("TakeScreenshot", null);
            HideSiteContextElementsCommand = new RoutedCommand("HideSiteContextElements", null);
            ShowBimDataCommand = new RoutedCommand("ShowBimData", null);
            SelectMatchingAssetsCommand = new RoutedCommand("SelectMatchingAssets", null);
            DeleteSelectedAssetsCommand = new RoutedCommand("DeleteSelectedAssets", null);
            // Class handler for every VisualSettingsWindow, registered once per process and
            // independent of any window instance.
            VisualSettingsWindow.WindowOpenedEvent.AddClassHandler<VisualSettingsWindow>(OnVisualSettingsOpened, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        }

        private static void OnVisualSettingsOpened(VisualSettingsWindow window, RoutedEventArgs args)
        {
            // As a static handler it finds the window through the application's main window, and
            // it does nothing when that is not a RendererWindow.
            if (EltadorRendererApp.Current?.MainWindow is RendererWindow window1)
            {
                window1._productPrompter?.ShowVisualSettingsArchDesignCollection();
            }
        }

        /// <summary>
        /// Reports topmost only while shutdown is requested and either the progress overlay is
        /// visible or the current mode still needs a save prompt. For example, a visible overlay
        /// without a shutdown request gives false.
        /// </summary>
        public override bool KeepTopmost => (_rendererProgressOverlay.IsVisible
                    || _applicationState.CurrentMode is { SavePromptRequired: true })
                          && _shutdownManager.IsShutdownRequested;

        private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RendererWindowViewModel.Scene))
            {
                _knownFailedModelKeys.Clear();
            }
        }

        /// <summary>
        /// Attached only for the duration of ConnectToCadAndRendererAsync, mirroring export
        /// progress in the loading panel.
        /// </summary>
        private void OnViewModelExportProgressChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RendererWindowViewModel.ExportProgress))
            {
                if (ViewModel.ExportProgress is { } exportProgress)
                {
                    LoadingState.Text = exportProgress.Item2;
                    // Export fills only the first half of the bar, leaving 0.5 to 1 for the
                    // converging animation; for example, an export fraction of 0.6 shows 0.3.
                    LoadingProgress.Value = exportProgress.Item1 * 0.5;
                    return;
                }

                // Null progress ends the export display: the label switches to renderer startup
                // and the Converging class animates the bar from 0.5 onward.
                LoadingState.Text = Localization.Commands.Start_Progress_Renderer_Name;
                LoadingProgress.Classes.Add(ProgressConvergingName);
            }
        }

        /// <summary>
        /// Methods that performs the script functionality "TakeScreenShotIntoDocument()"
        /// </summary>
        public Task TakeScreenshotIntoDocumentAsync()
        {
            // The screenshot needs the renderer, so while the loading panel is up the call fails
            // instead of waiting.
            if (LoadingPanel.IsVisible)
            {
                throw new InvalidOperationException("Eltador has not finished loading.");
            }

            return _takeScreenshotIntoDocumentCommand.TakeScreenshotAsync();
        }

        /// <summary>
        /// Methods that performs the script functionality "PromptForUnsavedChangesOnDocumentChange()"
        /// </summary>
        public async Task PromptForUnsavedChangesOnDocumentChangeAsync()
        {
            // Modes without a save prompt need nothing. This passes false, whereas
            // PromptForUnsavedChangesAsync passes true and OnClosing passes whether the close was
            // user initiated.
            if (_applicationState.CurrentMode is { SavePromptRequired: true } applicationModeState)
            {
                await applicationModeState.PromptForUnsavedChangesAsync(false);
            }
        }

        /// <summary>
        /// Methods that performs the script functionality "PromptForUnsavedChanges()"
        /// </summary>
        public async Task<bool> PromptForUnsavedChangesAsync()
        {
            // Defaults to true, so the result is false only when a save prompt was required and
            // the user chose Cancel; any other answer, or no prompt at all, returns true.
            var isSavePromptButDidNotPromptOrChoseSaveOrCancel = true;

            if (_applicationState.CurrentMode is { SavePromptRequired: true } applicationModeState)
            {
                isSavePromptButDidNotPromptOrChoseSaveOrCancel = await applicationModeState.PromptForUnsavedChangesAsync(true) != DialogResult.Cancel;
            }

            return isSavePromptButDidNotPromptOrChoseSaveOrCancel;
        }

        private void OnCustomIconSettingChanged(object? sender, PropertyChangedEventArgs e)
        {
            LoadIcon();
        }

        private void LoadIcon()
        {
            var iconPath = IconPath;
            // A file-system path yields a file URI, while the default avares: URI does not and
            // goes straight to the asset loader.
            var iconUri = new Uri(iconPath);
            if (iconUri.IsFile)
            {
                try
                {
                    // WindowIcon reads the file directly; a broken or unreadable file falls back
                    // to the default resource rather than leaving the window without an icon.
                    Icon = new WindowIcon(iconPath);
                    return;
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex, $"Failed to load custom icon from '{iconPath}'. Reverting to default icon.", LogLevel.Warning);
                    iconUri = new Uri(DefaultIconPath);
                }
            }

            // Reached for the default icon and for a custom icon that failed to load.
            using var iconStream = AssetLoader.Open(iconUri);
            Icon = new WindowIcon(iconStream);
        }

        protected override void OnKeyDown(Avalonia.Input.KeyEventArgs e)
        {
            // Passes the focused element as sender so a focused TextBox keeps its typing keys;
            // Handled reflects whether HandleKeyDown used the key.
            e.Handled = HandleKeyDown(FocusManager?.GetFocusedElement(), e.PhysicalKey);
        }

        private void KeyInputHandler_OnKeyDownAsync(object? sender, KeyInputEventArgs e)
        {
            // Keys from the input handler raise no routed event, so the handled result is not
            // used.
            HandleKeyDown(sender, e.Key);
        }

        private void SettingsData_SettingChanged(object? sender, SettingChangedEventArgs e)
        {
            // A change to either half of the screenshot hotkey re-registers it; the pin setting
            // matters only on Windows, where pinning uses window ownership.
            if (e.SettingType == typeof(ScreenshotHotKeyModifierKeys) ||
                e.SettingType == typeof(ScreenshotHotKeyPurePhysicalKey))
                UpdateHotkeys();
            if (e.SettingType == typeof(KeepEltadorWindowTopmost) && OperatingSystem.IsWindows())
                UpdatePinnedState();
        }

        private void UpdateHotkeys()
        {
            // Settings store the hotkey as integers cast to the Avalonia enums, and
            // PhysicalKey.None removes the gesture.
            var modifiers = (KeyModifiers)_settingsDataProvider.CurrentSettingsData.GetValue<ScreenshotHotKeyModifierKeys, int>();
            var physicalKey = (PhysicalKey)_settingsDataProvider.CurrentSettingsData.GetValue<ScreenshotHotKeyPurePhysicalKey, int>();
            if (physicalKey != PhysicalKey.None)
            {
                try
                {
                    // Registers the key with the input handler. If this throws, the method returns
                    // early and the previous gesture stays in place.
                    _keyInputHandler.SubscribeToKey(physicalKey);
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex, "Failed to register screenshot hotkey with renderer.", LogLevel.Error);
                    return;
                }

                // The gesture combines the QWERTY key for the physical key with the stored
                // modifiers; for example, PhysicalKey.S with Ctrl becomes Ctrl+S on the routed
                // command.
                TakeScreenshotCommand.Gesture = new KeyGesture(physicalKey.ToQwertyKey(), modifiers);
            }
            else
            {
                TakeScreenshotCommand.Gesture = null;
            }
        }

        /// <summary>
        /// Nesting depth of WindowUnpinScope instances. The window is unpinned when the depth goes
        /// from 0 to 1 and re-pinned when it returns to 0; it is changed only on the UI thread.
        /// </summary>
        private int _unpinDepth;

        /// <summary>
        /// Pins the window by making the CAD host window its Win32 owner, or unpins it by clearing
        /// the owner. Without an override, pinning follows the keep-topmost setting and is off
        /// while an export is in progress.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private void UpdatePinnedState(bool? isPinnedOverride = null)
        {
            var handle = TryGetPlatformHandle();
            if (handle == null)
            {
                // No native handle yet, so there is nothing to pin.
                return;
            }
            // Example: with no override, the setting on and ExportProgress null, the owner is the
            // host handle; the same case with an export running gives IntPtr.Zero and unpins.
            IntPtr owner = (isPinnedOverride ?? (_settingsDataProvider.CurrentSettingsData.GetSetting<KeepEltadorWindowTopmost>().Value.Value && ViewModel.ExportProgress == null)) ?
                _cadEnvironment.GetHostWindowHandle() : IntPtr.Zero;
            // On a top-level window, GWL_HWNDPARENT sets the owner, and an owned window stays
            // above its owner in Z-order.
            User32.SetWindowLongPtr(handle.Handle, User32.GWL.GWL_HWNDPARENT, owner);
            if (owner != IntPtr.Zero)
            {
                // The destroy hook is limited to the host's process and thread, so it sees only
                // that thread's object destruction.
                var ownerThreadId = User32.GetWindowThreadProcessId(owner, out var ownerProcessId);
                // Any earlier hook is removed first, so at most one owner hook is installed.
                UnhookPinnedWindowEvent();
                // Once shutdown is requested, the first destroy event on the host thread detaches
                // this window from its owner, shows it without activating it and removes the hook.
                // This way the window is not destroyed together with the host.
                _win32OwnerHook = User32.SetWinEventHook(
                    User32.WindowEvents.EVENT_OBJECT_DESTROY, User32.WindowEvents.EVENT_OBJECT_DESTROY,
                    Marshal.GetHINSTANCE(GetType().Module), _win32OwnerHookDelegate ??= (hWinEventHook, windowEvent, hWnd, idObject, idChild, dwEventThread, dwmsEventTime) =>
                    {
                        // Outside a shutdown the event is ignored and the hook stays installed.
                        if (!_shutdownManager.IsShutdownRequested)
                        {
                            return;
                        }

                        User32.SetWindowLongPtr(handle.Handle, User32.GWL.GWL_HWNDPARENT, IntPtr.Zero);
                        User32.ShowWindow(handle.Handle, User32.CmdShow.SW_SHOWNA);
                        UnhookPinnedWindowEvent();
                    }, ownerProcessId, ownerThreadId, 0);
            }
            else
            {
                // Unpinned, so there is no owner to watch.
                UnhookPinnedWindowEvent();
            }
        }

        [SupportedOSPlatform("windows")]
        private void UnhookPinnedWindowEvent()
        {
            // Zero marks that no hook is installed, so repeated calls do nothing.
            if (_win32OwnerHook != 0)
            {
                User32.UnhookWinEvent(_win32OwnerHook);
                _win32OwnerHook = 0;
            }
        }

        [SupportedOSPlatform("windows")]
        private class WindowUnpinScope : IDisposable
        {
            private readonly RendererWindow _window;

            public WindowUnpinScope(RendererWindow window)
            {
                // The depth counter is plain int arithmetic, so both creation and disposal are
                // required to run on the UI thread.
                Dispatcher.UIThread.VerifyAccess();
                _window = window;
                if (++_window._unpinDepth == 1)
                    _window.UpdatePinnedState(false);
            }

            public void Dispose()
            {
                Dispatcher.UIThread.VerifyAccess();
                if (--_window._unpinDepth == 0)
                    _window.RestorePinnedStateOnActivation();
            }
        }

        [SupportedOSPlatform("windows")]
        private class RenderingSessionWithWindowUnpin : ICadRenderingSession
        {
            private readonly ICadRenderingSession _session;
            private readonly RendererWindow _window;

            public RenderingSessionWithWindowUnpin(ICadRenderingSession session, RendererWindow window)
            {
                _session = session;
                _window = window;
            }

            /// <summary>
            /// Awaiting inside the using keeps the scope alive until the call completes or fails;
            /// returning the task unawaited would re-pin immediately.
            /// </summary>
            private async Task<T> WithWindowUnpinAsync<T>(Func<Task<T>> method)
            {
                using var _ = _window.BeginWindowUnpinScope();
                return await method();
            }

            private async Task WithWindowUnpinAsync(Func<Task> method)
            {
                using var _ = _window.BeginWindowUnpinScope();
                // ReSharper disable once RedundantAwaitBeforeFinallyInAsyncMethod
                await method();
            }

            public Task<Cad.Assets.AssetOperationResult[]> ExecuteAssetOperationsAsync(IProgress<int>? progress, params Cad.Assets.ICadAssetOperation[] operations)
                => WithWindowUnpinAsync(() => _session.ExecuteAssetOperationsAsync(progress, operations));

            public Task ExportDocumentAsync(ICadDocument document)
                => WithWindowUnpinAsync(() => _session.ExportDocumentAsync(document));

            public Task ExportViewAsync(Cad.Views.ICadView view)
                => WithWindowUnpinAsync(() => _session.ExportViewAsync(view));

            public Task ExportViewportAsync()
                => WithWindowUnpinAsync(() => _session.ExportViewportAsync());

            public Task<Cad.Bim.IBimElement[]> GetAllBimElementsAsync()
                => WithWindowUnpinAsync(() => _session.GetAllBimElementsAsync());

            /// <summary>
            /// The remaining members forward directly without unpinning.
            /// </summary>
            public Task StopLiveSyncAsync()
                => _session.StopLiveSyncAsync();

            public Task OverwriteMaterialAsync(Cad.Materials.ICadMaterial material, Cad.Materials.Material data)
                => _session.OverwriteMaterialAsync(material, data);

            public Task SetCaptureStateAsync(CaptureState captureState)
                => _session.SetCaptureStateAsync(captureState);

            public Task SetLiveUpdatesRestrictionAsync(LiveUpdatesRestriction liveUpdatesRestriction)
                => _session.SetLiveUpdatesRestrictionAsync(liveUpdatesRestriction);

            public Task SetReportedViewAsync(Cad.Views.ICadView view)
                => _session.SetReportedViewAsync(view);

            public Task SetExportTargetAsync(ExportTarget exportTarget)
                => _session.SetExportTargetAsync(exportTarget);
        }

        [SupportedOSPlatform("windows")]
        public IDisposable BeginWindowUnpinScope()
        {
            return new WindowUnpinScope(this);
        }

        /// <summary>
        /// Returns true when the key was consumed. Keys are ignored entirely while the GUI mode is
        /// Forbidden or a TextBox has focus, so typing never turns into mode switches.
        /// </summary>
        private bool HandleKeyDown(object? sender, PhysicalKey key)
        {
            if (_applicationState.GuiMode == GuiMode.Forbidden || sender is TextBox)
            {
                return false;
            }
            switch (key)
            {
                // Letter keys toggle their mode: they enter it, or leave to no mode when it is
                // already active. The mode tasks are not awaited because ToggleGuiModeAsync
                // handles its own document errors.
                case PhysicalKey.B:
                    _ = ToggleGuiModeAsync(GuiMode.Bim);
                    break;

                case PhysicalKey.C:
                    _ = ToggleGuiModeAsync(GuiMode.Collaboration);
                    break;

                case PhysicalKey.V:
                    _ = ToggleGuiModeAsync(GuiMode.VideoEditor);
                    break;

                case PhysicalKey.F:
                    _ = ToggleGuiModeAsync(GuiMode.ViewManagement);
                    break;

                case PhysicalKey.L:
                    _ = ToggleGuiModeAsync(GuiMode.AssetLibrary);
                    break;

                // N acts only while the building performance toolbar button is visible; otherwise
                // it falls through to the default branch.
                case PhysicalKey.N when Toolbar.GuiModeBuildingPerformance.IsVisible:
                    _ = ToggleGuiModeAsync(GuiMode.BuildingPerformance);
                    break;

                case PhysicalKey.O:
                    _ = ToggleGuiModeAsync(GuiMode.SiteContext);
                    break;

                case PhysicalKey.J:
                    _ = ToggleGuiModeAsync(GuiMode.RoomBook);
                    break;

                case PhysicalKey.H:
                    // The help panel is then shown or cleared by the IsExpanded change handler.
                    _helpPanelState.IsExpanded = !_helpPanelState.IsExpanded;
                    break;

                case PhysicalKey.M:
                    // The mini map does not toggle in orthographic projection, but M is still
                    // reported as handled.
                    if (_cameraProjectionState.IsInOrthographicMode)
                    {
                        return true;
                    }
                    _miniMapState.IsMiniMapActive = !_miniMapState.IsMiniMapActive;
                    break;
                default:
                    // Other keys go to the current mode first; only keys it does not handle reach
                    // the window's own bindings.
                    if (_applicationState.CurrentMode?.TryHandleInput(key) == true)
                    {
                        return true;
                    }
                    if (key == PhysicalKey.Escape)
                    {
                        // Escape first stops a running capture; only when nothing was stopped does
                        // it leave the current mode.
                        if (TryStopCapturing())
                        {
                            return true;
                        }
                        _ = _applicationState.ResetGuiModeAsync();
                    }
                    else if (key == PhysicalKey.PageUp || (_keyInputHandler.IsNumLockOff() && key == PhysicalKey.NumPad9))
                    {
                        // PageUp, or numpad 9 with NumLock off, goes to the previous favorite
                        // view; failures are only logged.
                        _ = _favoriteViewSelector.NavigateToPreviousFavoriteViewAsync()
                            .ContinueWith(t => _logger.LogException(t.Exception!), TaskContinuationOptions.OnlyOnFaulted);
                    }
                    else if (key == PhysicalKey.PageDown || (_keyInputHandler.IsNumLockOff() && key == PhysicalKey.NumPad3))
                    {
                        // PageDown, or numpad 3 with NumLock off, goes to the next favorite view.
                        _ = _favoriteViewSelector.NavigateToNextFavoriteViewAsync()
                            .ContinueWith(t => _logger.LogException(t.Exception!), TaskContinuationOptions.OnlyOnFaulted);
                    }
                    else
                    {
                        // Support handling screenshot keys with modifiers
                        var gestureKey = TakeScreenshotCommand.Gesture;
                        // HandleKeyDown receives only the physical key, so the modifiers come from
                        // the input handler. For example, a Ctrl+S gesture fires only when S
                        // arrives while Ctrl is down and the command can execute.
                        if (gestureKey?.Key == key.ToQwertyKey()
                            && gestureKey.KeyModifiers == _keyInputHandler.GetModifiers()
                            && TakeScreenshotCommand.CanExecute(null, this))
                        {
                            TakeScreenshotCommand.Execute(null, this);
                            return true;
                        }

                        // Unmatched keys are reported as not handled.
                        return false;
                    }
                    break;
            }
            // Every branch above that reaches this point counts as handled.
            return true;
        }

        private void HelpPanelState_OnIsExpandedChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (_helpPanelState.IsExpanded)
            {
                ShowHelpPanel();
            }
            else
            {
                // Collapsing clears and hides the right panel.
                CloseRendererPanel(RendererWindowHostPanelOrientation.Right);
            }
        }

        private void ShowHelpPanel()
        {
            ShowRendererPanel(panel =>
            {
                // A new help panel instance is created each time the panel is shown.
                panel.Child = _helpPanelFactory.Invoke();
            }, RendererWindowHostPanelOrientation.Right);
        }

        private void EltadorWindowCaptionManager_BrandedCaptionChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Marshalled to the UI thread before Title is touched.
            _ = Dispatcher.UIThread.InvokeAsync(() => Title = _eltadorWindowCaptionManager.BrandedCaption);
        }

        private async Task ToggleGuiModeAsync(GuiMode guiMode)
        {
            try
            {
                // Pressing the key of the active mode again toggles it off by resetting to no
                // mode.
                if (_applicationState.GuiMode != guiMode)
                {
                    await _applicationState.TryEnterGuiModeAsync(guiMode);
                }
                else
                {
                    await _applicationState.ResetGuiModeAsync();
                }
            }
            catch (Exception ex) when (ex is DocumentClosedException or DocumentInaccessibleException)
            {
                // Both exception types carry the document; when it is null the error is logged
                // only, with no dialog.
                var document = (ex as DocumentClosedException)?.Document ?? (ex as DocumentInaccessibleException)?.Document;
                if (document == null)
                {
                    _logger.LogCritical("Document source is null. Eltador was started without a document?");
                    return;
                }

                // The dialog is titled with the mode's display label.
                ShowDocumentClosedMessageBox(GuiModeTextConverter.GetModeLabel(guiMode));
            }
        }

        private bool TryStopCapturing()
        {
            // Only these capture states count as an active capture that Escape can stop.
            if (_apiCaptureState.State is CaptureStates.Running
                or CaptureStates.Finalizing
                or CaptureStates.CapturingScreenshot
                or CaptureStates.CapturingAnimation
                or CaptureStates.RenderingFirstFrame)
            {
                // The API scope is disposed right after the stop request; without a capture API
                // nothing is stopped and false is returned.
                using var scope = _eltador.BeginApiScope();
                if (scope.TryGetCaptureApi(out var captureApi))
                {
                    captureApi.StopCapturing();
                    return true;
                }
            }
            return false;
        }

        private void ShowDocumentClosedMessageBox(string? title)
        {
            // Brings the window forward so the dialog is seen.
            Activate();
            _ = _applicationState.ShowDialogAsync(title, Localization.Miscellaneous.Error_DocumentClosed_Body, b => b.WithOkButton());
        }

        /// <summary>
        /// Runs on the UI thread. A fresh lifetime scope is created before the old one is disposed,
        /// so old panels keep their services until they are replaced. It is tagged with the new
        /// mode and, when a mode is active, extended with that mode's services.
        /// </summary>
        private void ApplicationModeState_OnGuiModeChanged(object? sender, GuiModeChangedEventArgs e)
        {
            Dispatcher.UIThread.VerifyAccess();

            var previousModeScope = _applicationModeLifetimeScope;

            _applicationModeLifetimeScope = _applicationState.CurrentMode is { } applicationModeState
                ? _avaloniaComponentContext.BeginLifetimeScope(e.NewMode, applicationModeState.RegisterModeServices)
                : _avaloniaComponentContext.BeginLifetimeScope(e.NewMode);

            try
            {
                // The finally disposes the previous scope even if rebuilding the panels throws.
                OnGuiModeChanged(e, _applicationModeLifetimeScope);
            }
            finally
            {
                previousModeScope?.Dispose();
            }


            // Entering the video editor also triggers a product prompt.
            if (e.NewMode == GuiMode.VideoEditor)
            {
                _productPrompter?.ShowVideoEditorArchDesignCollection();
            }

            
        }

        /// <summary>
        /// Rebuilds the mode's overlays and panels from its lifetime scope. A left or bottom panel
        /// is replaced in place when the new mode supplies one and closed otherwise; the right
        /// panel is left alone. Any failure is shown as an error dialog titled with the mode label.
        /// </summary>
        private void OnGuiModeChanged(GuiModeChangedEventArgs e, ILifetimeScope modeLifetimeScope)
        {
            try
            {
                switch (e.NewMode)
                {
                    // Modes at or below Forbidden, or any mode with no current mode state, only
                    // close the left and bottom panels.
                    case <= GuiMode.Forbidden:
                    case var _ when _applicationState.CurrentMode == null:
                        CloseRendererPanel(RendererWindowHostPanelOrientation.Left);
                        CloseRendererPanel(RendererWindowHostPanelOrientation.Bottom);
                        break;
                    default:
                        // Overlays are created before the panels but shown after them.
                        var windows = _applicationState.CurrentMode.CreateOverlays(modeLifetimeScope, this);
                        var panels = _applicationState.CurrentMode.CreatePanels(modeLifetimeScope).ToArray();
                        if (!panels.Any(mp => mp.orientation == RendererWindowHostPanelOrientation.Left))
                        {
                            // Only close left panel, when the new mode doesn't create a new one.
                            // Otherwise the left panel is simply updated with the new one.
                            CloseRendererPanel(RendererWindowHostPanelOrientation.Left);
                        }
                        if (!panels.Any(mp => mp.orientation == RendererWindowHostPanelOrientation.Bottom))
                        {
                            // Only close bottom panel, when the new mode doesn't create a new one.
                            // Otherwise the bottom panel is simply updated with the new one.
                            CloseRendererPanel(RendererWindowHostPanelOrientation.Bottom);
                        }

                        foreach (var (panel, orientation) in panels)
                        {
                            // Panels are shown in the order the mode returned them;
                            // ShowRendererPanel drops any panel whose orientation is not left,
                            // bottom or right.
                            ShowRendererPanel(host => host.Child = panel, orientation);
                        }

                        foreach (var window in windows)
                        {
                            window.Show();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                var mode = GuiModeTextConverter.GetModeLabel(e.NewMode);
                // Uses the exception's user-facing message when it has one, otherwise the generic
                // error text formatted with the mode label.
                var message = ex.GetUserFriendlyMessage() ?? string.Format(Miscellaneous.Generic_OperationError_Body, mode);
                _applicationState.ShowDialogAsync(mode, message, b => b.WithOkButton(), MessageBox.ErrorIcon);
            }
        }

        /// <summary>
        /// Lets the caller fill the decorator, then shows it; unknown orientations are ignored.
        /// </summary>
        internal void ShowRendererPanel(Action<Decorator> configure, RendererWindowHostPanelOrientation orientation)
        {
            Dispatcher.UIThread.VerifyAccess();

            var panel = GetRendererPanel(orientation);
            if (panel != null)
            {
                configure(panel);
                panel.IsVisible = true;
            }
        }

        internal void CloseRendererPanel(RendererWindowHostPanelOrientation orientation)
        {
            // Clearing Child releases the panel's content so a hidden decorator does not keep it.
            var panel = GetRendererPanel(orientation);
            if (panel != null)
            {
                panel.Child = null;
                panel.IsVisible = false;
            }
        }

        private Decorator? GetRendererPanel(RendererWindowHostPanelOrientation orientation) => orientation switch
        {
            RendererWindowHostPanelOrientation.Left => LeftPanel,
            RendererWindowHostPanelOrientation.Bottom => BottomPanel,
            RendererWindowHostPanelOrientation.Right => RightPanel,
            _ => null
        };

        /// <summary>
        /// A mode can be left only while some mode is active.
        /// </summary>
        private void ExitApplicationMode_CanExecute(object? sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _applicationState.GuiMode != GuiMode.None;
        }

        private void ExitApplicationMode_OnExecuted(object? sender, ExecutedRoutedEventArgs e)
        {
            _ = _applicationState.ResetGuiModeAsync();
        }

        /// <summary>
        /// Availability and execution both delegate to the screenshot UI command.
        /// </summary>
        private void TakeScreenshot_CanExecute(object? sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _takeScreenshotCommand.CanExecute(e.Parameter);
        }

        private void TakeScreenshot_OnExecuted(object? sender, ExecutedRoutedEventArgs e)
        {
            _takeScreenshotCommand.Execute(e.Parameter);
        }

        private void HideSiteContextElements_CanExecute(object? sender, CanExecuteRoutedEventArgs e)
        {
            // Hiding site-context elements applies only in site-context mode, where the left panel
            // holds the SiteContextPanel.
            e.CanExecute = _applicationState.GuiMode == GuiMode.SiteContext;
        }

        private void HideSiteContextElements_Executed(object? sender, ExecutedRoutedEventArgs e)
        {
            // If the left decorator does not hold a site-context panel, nothing happens.
            if (SiteContextPanel != null)
            {
                SiteContextPanel.HideSiteContextElements.Execute(null, SiteContextPanel);
            }
        }

        private void New_CanExecute(object? sender, CanExecuteRoutedEventArgs e)
        {
            // Creating an issue needs the capture API and is blocked in Forbidden, site-context
            // and color/material editor modes.
            e.CanExecute = _apiCaptureState.IsAvailable
                           && _applicationState.GuiMode is not (GuiMode.Forbidden or GuiMode.SiteContext or GuiMode.ColorAndMaterialEditor);
        }

        /// <summary>
        /// Creates a collaboration issue from the context menu by switching to collaboration mode.
        /// If that succeeds, it runs New on the left panel's content with a new issue placed at the
        /// last clicked world position, or with null when the last selection was not an entity
        /// selection.
        /// </summary>
        private async void New_Executed(object? sender, ExecutedRoutedEventArgs e)
        {
            var previousGuiMode = _applicationState.GuiMode;
            if (await _applicationState.TryEnterGuiModeAsync(GuiMode.Collaboration))
            {
                // Receives the mode that was active before the switch.
                CollaborationObserver.OnIssueCreatedViaContextMenu(previousGuiMode);
                var issue = _selectionState.LastSelectionEvent is EntitySelectionEventArgs selection
                    ? new CollaborationIssue(0, default, null, default, null) { Position = selection.WorldspacePosition }
                    : null;
                ApplicationCommands.New.Execute(issue, LeftPanel.Child);
            }
        }

        /// <summary>
        /// Performs the script functionality "ConnectToCad()", if <paramref name="cancellationToken"/> isn't canceled and <see langword="await"/>s the documents to be reloaded.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token that can be used if "ConnectToCad()" shall not be executed or to cancel "ConnectToCad()".</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        [MemberNotNull(nameof(RenderingSession))]
        [MemberNotNull(nameof(EltadorRendererManager))]
        public async Task ConnectToCadAndRendererAsync(CancellationToken cancellationToken)
        {
            // Stored for later retries, toast delays and update-error continuations that outlive
            // this call.
            _windowClosedCancellationToken = cancellationToken;
            LoadingState.Text = Miscellaneous.Generic_AcquiringLicense_Name;
            LoadingProgress.Value = 0;
            LoadingPanel.IsVisible = true;

            // Throws InactiveLicenseException when no active session is obtained, so the renderer
            // is never started without a license.
            await PerformLicenseCheckAsync(cancellationToken);

            SubscribeToToastServices(); // only show toasts after we have a valid license

            LoadingState.Text = Miscellaneous.Generic_Loading_Name;
            // Started without being awaited so the CAD session can begin alongside it; the task is
            // also kept for disposal in OnClosing.
            _rendererStartupTask = StartRendererAsync(cancellationToken);

            if (OperatingSystem.IsWindows())
            {
                // The window stays unpinned while loading.
                UpdatePinnedState(false);
            }
            // Export progress is mirrored into the loading panel only until the connection is
            // established; the finally removes both startup-only handlers.
            ViewModel.PropertyChanged += OnViewModelExportProgressChanged;
            try
            {
                // The CAD session start receives the renderer task. Here the renderer is awaited
                // first, so focus tracking and the foreground check begin before the session
                // completes.
                var connectToCadTask = ViewModel.StartCadRenderingSessionAsync(_rendererStartupTask, cancellationToken);
                EltadorRendererManager = await _rendererStartupTask.WaitAsync(cancellationToken);
                // Renderer focus changes are one of the triggers that flush queued toasts.
                EltadorRendererManager.IsFocusedChanged += OnCanShowNewToastChanged;
                ActivateIfRendererIsForeground();

                var cadRenderingSession = await connectToCadTask.WaitAsync(cancellationToken);
                // On Windows the session is wrapped so exports and asset operations unpin the
                // window.
                RenderingSession = OperatingSystem.IsWindows() ? new RenderingSessionWithWindowUnpin(cadRenderingSession, this) : cadRenderingSession;

                // Cancelling the connect token drops the session, which makes
                // RetryEngageLicenseAsync reconnect fully next time.
                cancellationToken.Register(() => RenderingSession = null);
            }
            finally
            {
                // Renderer update errors are routed through this window only during startup; after
                // this line the static subscription is gone.
                EltadorScene.MainSceneRendererUpdateStarting -= OnRendererUpdateStarting;
                ViewModel.PropertyChanged -= OnViewModelExportProgressChanged;
            }

            // The Converging style animates the bar from 0.5 to 1 over 30 seconds while the
            // renderer works toward idle.
            LoadingProgress.Classes.Add(ProgressConvergingName);

            try
            {
                await EltadorRendererManager.WaitForRendererIdleAsync(cancellationToken);
            }
            finally
            {
                // Removed even on cancellation, so the animation class never outlives the wait.
                LoadingProgress.Classes.Remove(ProgressConvergingName);
            }

            // If the animation had not reached the end, the bar is filled and held for 100 ms; for
            // example, a bar at 0.8 when the renderer goes idle jumps to 1 before the panel hides.
            if (LoadingProgress.Value < 1)
            {
                LoadingProgress.Value = 1;
                await Task.Delay(100, cancellationToken);
            }

            // Screenshot capture is enabled on the session only when the screenshot command can
            // run; the session may already be null if the token was cancelled meanwhile.
            if (RenderingSession != null && TakeScreenshotCommand.CanExecute(null, this))
            {
                await RenderingSession.SetCaptureStateAsync(new CaptureState { IsCapturing = false, CapturingAllowed = true });
            }

            // Resets the loading UI so a later reconnect starts from an empty bar.
            LoadingPanel.IsVisible = false;
            LoadingProgress.Value = 0;
            LoadingState.Text = null;

            // Renderer callbacks are registered only once the renderer is idle and the loading
            // panel is gone.
            AddContextMenuCallBack();
            AddBoundingBoxWarningCallback();
            if (_helpPanelState.IsExpanded)
            {
                ShowHelpPanel();
            }

            if (OperatingSystem.IsWindows())
            {
                // The child window style is switched on for the renderer's native window while it
                // is embedded in RendererControl, and switched off again after pinning is
                // restored.
                ToggleChildWindowStyle(EltadorRendererManager.WindowHandle, true);
            }
            RendererPlaceholder.Children.Add(new RendererControl(EltadorRendererManager));
            // Export errors are reported only after startup; OnClosed unsubscribes this handler.
            _documentExportMonitor.DocumentExportError += OnDocumentExportError;
            ActivateIfRendererIsForeground();
            if (OperatingSystem.IsWindows())
            {
                // Re-pins once the window is active, then installs the CBT hook that raises this
                // window whenever the embedded renderer is activated or clicked.
                RestorePinnedStateOnActivation();
                ToggleChildWindowStyle(EltadorRendererManager.WindowHandle, false);
                PrepareForChildWindow();
            }
            _productPrompter.ShowStartupPrompt();

            
        }

        /// <summary>
        /// On Windows, activates this window when the embedded renderer's native window holds the
        /// foreground, so IsActive-based checks such as pinning and toasts see the window as
        /// active.
        /// </summary>
        private void ActivateIfRendererIsForeground()
        {
            if (OperatingSystem.IsWindows() && User32.GetForegroundWindow() == EltadorRendererManager!.WindowHandle)
            {
                Activate();
            }
        }

        [SupportedOSPlatform("windows")]
        private void RestorePinnedStateOnActivation()
        {
            // Pinning is applied at once when the window is active; otherwise a one-shot Activated
            // handler applies it on the next activation.
            if (IsActive)
                UpdatePinnedState();
            else
                Activated += OnActivatedRestorePinnedState;
        }

        /// <summary>
        /// Removes itself after the first activation, so later activations do not update the pinned
        /// state again.
        /// </summary>
        private void OnActivatedRestorePinnedState(object? sender, EventArgs e)
        {
            UpdatePinnedState();
            Activated -= OnActivatedRestorePinnedState;
        }

        /// <summary>
        /// Registers the renderer's context-menu callback through a short-lived API scope. Without
        /// a selection API no callback is registered, so the renderer raises no context menu here.
        /// </summary>
        private void AddContextMenuCallBack()
        {
            using var scope = _eltador.BeginApiScope();

            if (!scope.TryGetSelectionApi(out var selectionApi))
            {
                return;
            }

            // The subscription handle is written into the field by ref, and OnClosed disposes it.
            selectionApi.RegisterContextMenuOpenCallback(SelectionApi_OnContextMenuOpen, ref _contextMenuCallbackSubscriptionContext);
        }

        /// <summary>
        /// The renderer calls this when it requests a context menu. A modelId of uint.MaxValue
        /// clears the item; otherwise the scene maps the model/instance pair to its item, giving
        /// null when there is no scene.
        /// </summary>
        private void SelectionApi_OnContextMenuOpen(uint modelId, uint instanceId)
        {
            _contextMenuItem = modelId == uint.MaxValue ? null : ViewModel.Scene?.GetItemFromModelInstanceId(new ModelEntityId(modelId, instanceId));

            // The menu itself opens on the UI thread, and no menu appears in Forbidden mode.
            Dispatcher.UIThread.Post(() =>
            {
                if (_applicationState.GuiMode == GuiMode.Forbidden)
                {
                    return;
                }

                Activate();

                // The menu is anchored to a 1×1 rectangle at the mouse position in placeholder
                // coordinates and opens toward the bottom right of it.
                var screenPosition = this.GetMouseScreenPosition();
                var mousePosition = RendererPlaceholder.PointToClient(screenPosition);
                var mouseRect = new Rect(mousePosition, new Size(1, 1));

                RendererContextMenu.Placement = PlacementMode.AnchorAndGravity;
                RendererContextMenu.PlacementGravity = PopupGravity.BottomRight;
                RendererContextMenu.PlacementRect = mouseRect;

                RendererContextMenu.Open(RendererPlaceholder);
            });
        }

        /// <summary>
        /// Registers for every bounding-box event flag. Each event, whatever its coordinates, shows
        /// the flickering warning toast on the UI thread.
        /// </summary>
        private void AddBoundingBoxWarningCallback()
        {
            using var scope = _eltador.BeginApiScope();

            if (!scope.TryGetBoundingBoxApi(out var boundingBoxApi))
            {
                return;
            }

            // The delegate is kept in a field so it stays reachable while it is registered with
            // the renderer.
            _apiOnBoundingBoxCallback = (eventFlags, centerX, centerY, centerZ, sizeX, sizeY, sizeZ, userData) =>
            {
                Dispatcher.UIThread.InvokeAsync(() => { _toastNotificationService.ShowToast(this, Miscellaneous.Warning_Flickering_Body, Miscellaneous.Warning_Flickering_Title, -1, ToastControl.WarningIcon); });
            };
            boundingBoxApi.RegisterBoundingBoxCallback(EltadorAPI.BoundingBoxFlags.All, _apiOnBoundingBoxCallback, 0);
        }

        /// <summary>
        /// Installs a thread-local CBT hook on the renderer's window thread. When the embedded
        /// renderer window is activated, or a mouse click on it is skipped, this window is raised
        /// to the top of the Z-order without being moved, resized or activated. The hook is
        /// released when the renderer exits or the window closes.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private void PrepareForChildWindow()
        {
            var windowHandle = TryGetPlatformHandle()!.Handle;
            var embeddedRendererWindowHandle = EltadorRendererManager!.WindowHandle;
            var threadId = User32.GetWindowThreadProcessId(embeddedRendererWindowHandle, out _);
            _win32Hook = User32.SetWindowsHookEx(User32.WindowsHookType.WH_CBT,
                _win32HookDelegate ??= (code, wParam, lParam) =>
                {
                    switch ((User32.CbtHookAction)code)
                    {
                        case User32.CbtHookAction.HCBT_ACTIVATE when wParam == embeddedRendererWindowHandle:
                        case User32.CbtHookAction.HCBT_CLICKSKIP when Marshal.PtrToStructure<User32.MOUSEHOOKSTRUCT>(lParam).hwnd == embeddedRendererWindowHandle:
                            User32.SetWindowPos(windowHandle, User32.SetWindowPos_HWND_TOP, 0, 0, 0, 0,
                                User32.SetWindow_Pos.SWP_NOACTIVATE | User32.SetWindow_Pos.SWP_NOMOVE | User32.SetWindow_Pos.SWP_NOSIZE);
                            break;
                    }
                    // Every event is passed down the hook chain, whichever case above applied.
                    return User32.CallNextHookEx(code, wParam, lParam);
                }, 0, threadId);
        }

        /// <summary>
        /// Gathers the pre-init commands and the unloaded-state image, then starts the renderer. If
        /// either of the first two steps fails and the user does not choose to continue, the window
        /// closes and the method returns null instead of throwing.
        /// </summary>
        private async Task<EltadorRendererManager?> StartRendererAsync(CancellationToken cancellationToken)
        {
            var initParams = new EltadorNativeWindowApi.EltadorEmbeddedWindowInitParams() {erMinSleepMs = 60000};

            // Load preinit commands from scene initialized at startup and wait until loaded
            _preInitCommandCollector.MinLatency = Eltador.Gui.Utilities.ApplicationUtility.AskLongQuestions ? TimeSpan.FromSeconds(10) : TimeSpan.Zero;
            string[]? preInitCmds;
            try
            {
                // Completes when the scene initialized at startup has supplied its pre-init
                // commands; the minimum latency is ten seconds when AskLongQuestions is set and
                // zero otherwise.
                preInitCmds = await _preInitCommandCollector.Task.WaitAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Failed to apply the preinit commands.");
                // The error box ignores the startup token, so it is shown before the window closes
                // even when startup was cancelled.
                await this.ShowMessageBoxAsync(Localization.Feedback.StartupError_Feedback_Title, Localization.Feedback.StartupError_Feedback_Body, b => b.WithOkButton(), cancellationToken: CancellationToken.None);
                Close();
                return null;
            }

            string? documentUnloadedStateImagePath = null;
            try
            {
                // On failure the user can continue with no image path or exit; any result other
                // than Continue, including a dismissed dialog, closes the window.
                documentUnloadedStateImagePath = await _rendererResourcesUpdater.PrepareDocumentUnloadedStateImageAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Failed to apply the updated renderer resources.");
                switch (await _applicationState.ShowDialogAsync(
                            Miscellaneous.Generic_ApplyRendererResourcesUpdateError_Title,
                            Miscellaneous.Generic_ApplyRendererResourcesUpdateError_Body,
                            b =>
                            {
                                b.WithButton(DialogResult.Continue, buttonBuilder => buttonBuilder.Primary());
                                b.WithButton(DialogResult.Exit, buttonBuilder => buttonBuilder.Subtle());
                            }))
                {
                    case DialogResult.Continue:
                        break;
                    default:
                        Close();
                        return null;
                }
            }

            // Sent before all pre-init commands; for example, pre-init commands [a, b] give the
            // renderer [ExitVisualSettingsCloud, a, b].
            var exitEltadorVisualSettingsCloud = new CommandOptions.EltadorInitCommandOptions(@"ExitVisualSettingsCloud");

            // The main window handle is passed for launch diagnostics, and OnRendererClosed is
            // registered as the renderer's exit callback.
            return await EltadorRendererManager.StartAsync(LaunchDiagnosticsWindowHandleInfo.ForMainWindow(TryGetPlatformHandle()?.Handle), InfoBarControl.Preferences.AppInfoId, initParams,
                        new[] { exitEltadorVisualSettingsCloud }.Concat(preInitCmds.Select(cmd => new CommandOptions.EltadorInitCommandOptions(cmd))).ToArray(),
                        documentUnloadedStateImagePath,
                        OnRendererClosed).WaitAsync(cancellationToken);
        }

        /// <summary>
        /// Performs all necessary license checks.
        /// </summary>
        private async Task PerformLicenseCheckAsync(CancellationToken cancellationToken)
        {
            // Only one license check runs at a time. A new call cancels the previous one, waits
            // for its BeginSessionAsync to end, then starts its own attempt with a token linked to
            // the caller's. Example: check A is running when check B starts; B cancels A and
            // awaits it, A ends with InactiveLicenseException, and A's cleanup leaves B's token
            // source in place.
            _logger.LogInformation("Performing License Check...");

            CancellationTokenSource? existingCts = null;
            var beginLicenseSessionTask = Task.CompletedTask;
            var thisCallCts = new CancellationTokenSource();
            try
            {
                // Under the lock this call takes ownership and resets the published task until its
                // own session attempt exists.
                using (_activeLicenseCheckLock.EnterScope())
                {
                    if (_activeLicenseCheckCts != null)
                    {
                        _logger.LogInformation("Found ongoing license session operation.");
                        existingCts = _activeLicenseCheckCts;
                        beginLicenseSessionTask = _beginLicenseSessionTask;
                    }
                    _activeLicenseCheckCts = thisCallCts;
                    _beginLicenseSessionTask = Task.CompletedTask;
                }
                if (existingCts != null)
                {
                    _logger.LogInformation("Cancelling ongoing license session operation...");
                    // Cancellation makes the older BeginSessionAsync throw
                    // InactiveLicenseException, which the catch below swallows.
                    existingCts.Cancel();
                    try
                    {
                        _logger.LogInformation("Waiting for ongoing license session operation to complete...");
                        await beginLicenseSessionTask;
                    }
                    catch
                    {
                        // Ignore any errors
                    }
                }

                // Cancelled by either the window's token or a newer license check.
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, thisCallCts.Token);

                var beginSessionAsyncTask = BeginSessionAsync(cts.Token);

                using (_activeLicenseCheckLock.EnterScope())
                {
                    // Published so a later check can await this attempt.
                    _beginLicenseSessionTask = beginSessionAsyncTask;
                }
                try
                {
                    await beginSessionAsyncTask;
                    return;
                }
                finally
                {
                    // Ownership is cleared only if no newer check has taken over in the meantime.
                    using (_activeLicenseCheckLock.EnterScope())
                    {
                        if (_activeLicenseCheckCts == thisCallCts)
                        {
                            _activeLicenseCheckCts = null;
                        }
                    }
                }
            }
            finally
            {
                thisCallCts?.Dispose();
            }
        }

        /// <summary>
        /// Begins a product session with a timeout of LicenseTimeout.Default on top of the caller's
        /// token. Cancellation, timeout and any non-active session all surface as
        /// InactiveLicenseException; other errors are logged and rethrown.
        /// </summary>
        private async Task BeginSessionAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Beginning License Session...");

            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(LicenseTimeout.Default);

            // Stays null when BeginSessionAsync throws; the finally registers the window with
            // whatever was obtained.
            IProductSession session = null!;

            try
            {
                _logger.LogInformation($"Calling {nameof(IChaosSessionManager)}.{nameof(IChaosSessionManager.BeginSessionAsync)}('{ProductId.Eltador}')...");
                session = await _sessionManager.BeginSessionAsync(ProductId.Eltador, cts.Token);
                _logger.LogInformation($"{nameof(IChaosSessionManager)}.{nameof(IChaosSessionManager.BeginSessionAsync)}('{ProductId.Eltador}') successfully returned {nameof(IProductSession)} with ProductId: {session.ProductId}; State: {session.State}; Error: {session.Error};");
            }
            catch (OperationCanceledException)
            {
                _logger.LogWarning("License session engagement was canceled.");
                throw new InactiveLicenseException();
            }
            catch (Exception exc)
            {
                _logger.LogException(exc);
                throw;
            }
            finally
            {
                // Runs on success and failure alike, so the window's license registration is
                // updated for every attempt.
                _windowLicense.RegisterOrUpdateWindow(this, session);
            }

            if (session.State == ProductSessionState.Active)
            {
                // Only an active session is checked for upcoming expiry.
                _licenseExpirationChecker.CheckLicenseExpiration(this, session);
            }
            else
            {
                _logger.LogWarning($"Could not obtain an active license session. Error: {session.Error};");
                throw new InactiveLicenseException();
            }
        }

        /// <summary>
        /// Re-engages a license from any thread by switching to the UI thread first. With a live
        /// rendering session only the license is checked again; without one the full connect
        /// sequence runs. A still-inactive license is only logged; any other failure closes the
        /// window, after a startup error message unless the failure was a cancellation.
        /// </summary>
        private async Task RetryEngageLicenseAsync()
        {
            if (!Dispatcher.UIThread.CheckAccess())
            {
                await Dispatcher.UIThread.InvokeAsync(RetryEngageLicenseAsync);
                return;
            }

            try
            {
                if (RenderingSession != null)
                {
                    await PerformLicenseCheckAsync(_windowClosedCancellationToken);
                }
                else
                {
                    await ConnectToCadAndRendererAsync(_windowClosedCancellationToken);
                }
            }
            catch (InactiveLicenseException)
            {
                _logger.LogWarning("Retried to engage a license, but could not.");
            }
            catch (Exception exc)
            {
                if (exc is not OperationCanceledException)
                {
                    _logger.LogException(exc, "Failed while retrying to engage a license.", LogLevel.Critical);
                    await MessageBox.ShowAsync(this, Localization.Feedback.StartupError_Feedback_Title, Localization.Feedback.StartupError_Feedback_Body, b => b.WithOkButton());
                }
                Close();
            }
        }

        /// <summary>
        /// Example for the last condition: input detected 30 seconds ago passes, while input 2
        /// minutes 10 seconds ago fails and keeps toasts queued.
        /// </summary>
        private bool CanShowNewToast => _toastNotificationService.CanShowNewToast // no modal dialogs open
                                        && !_shutdownManager.IsShutdownRequested // not in engog shutdown process: don't prevent it from terminating
                                        && !LoadingPanel.IsVisible // renderer is ready
                                        && (IsActive || (EltadorRendererManager?.IsFocused ?? false)) // Avalonia or renderer window must be focused
                                        && TryGetPlatformHandle() != null // showing system-wide windows is unsupported, since the runtime can't find our window to render the toast over
                                        && DateTimeOffset.Now - _lastDetectedInputTime < ToastDisplayInputTimeout; // must have recent input

        /// <summary>
        /// Disconnect failures are logged with the inner exception of the faulted task.
        /// </summary>
        private void UnsubscribeFromToastServices(object? sender, EventArgs e)
        {
            _chaosNotifications.DisconnectAsync().ContinueWith(t => _logger.LogException(t.Exception!.InnerException!, "Failed to disconnect from Chaos Notifications", LogLevel.Error), TaskContinuationOptions.OnlyOnFaulted);
        }

        private void OnInputReceived(object? sender, EventArgs e)
        {
            OnLastInputChanged(TimeSpan.Zero);
        }

        /// <summary>
        /// wasOld comes from the previously detected input time. For example, stale earlier input
        /// followed by fresh input triggers a re-check of queued toasts, while otherwise only the
        /// timestamp is updated.
        /// </summary>
        private void OnLastInputChanged(TimeSpan timeSinceLastInput)
        {
            var wasOld = DateTimeOffset.Now - _lastDetectedInputTime >= ToastDisplayInputTimeout;

            _lastDetectedInputTime = DateTimeOffset.Now - timeSinceLastInput;

            if (wasOld && timeSinceLastInput < ToastDisplayInputTimeout)
            {
                OnCanShowNewToastChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Refreshes the last-input time from the operating system rather than from this window's
        /// own events, so input in other windows counts too.
        /// </summary>
        private void CheckForSystemInput()
        {
            static uint GetCounter(MacInterop.CoreGraphics.EventType eventType)
                => MacInterop.CoreGraphics.CounterForEventType(MacInterop.CoreGraphics.EventSourceStateID.CombinedSessionState, eventType);

            if (OperatingSystem.IsWindows())
            {
                // size must hold the structure's byte size (two 32-bit fields) before
                // GetLastInputInfo is called.
                var lastInputInfo = new User32.LASTINPUTINFO { size = 8 };
                if (User32.GetLastInputInfo(ref lastInputInfo))
                {
                    // Idle time is the current tick count minus the tick of the last input; for
                    // example, 1,000,000 − 880,000 = 120,000 ms, exactly the two-minute timeout.
                    OnLastInputChanged(TimeSpan.FromMilliseconds((long)unchecked((uint)GetTickCount64() - lastInputInfo.time)));
                }
            }
            else if (OperatingSystem.IsMacOS())
            {
                // macOS offers counters rather than a timestamp, so any change in the summed
                // counters is treated as input that just happened.
                var eventCount = GetCounter(MacInterop.CoreGraphics.EventType.MouseMoved)
                                 + GetCounter(MacInterop.CoreGraphics.EventType.KeyDown)
                                 + GetCounter(MacInterop.CoreGraphics.EventType.TabletPointer);
                if (eventCount != _macEventCount)
                {
                    _macEventCount = eventCount;
                    OnLastInputChanged(TimeSpan.Zero);
                }
            }
            else
            {
                // Other platforms are not supported; the exception surfaces from the UI-thread
                // callbacks that call this method.
                throw new PlatformNotSupportedException();
            }
        }

        /// <summary>
        /// The decision is made on the UI thread after refreshing the input time: the toast is
        /// either shown at once or queued.
        /// </summary>
        private void OnToastReceived(object? sender, ToastReceivedEventArgs e)
        {
            Dispatcher.UIThread.Post(() =>
            {
                CheckForSystemInput();
                if (!CanShowNewToast)
                {
                    _pendingToasts.Enqueue(e);
                    return;
                }

                _ = DisplayToastsAsync([e]);
            });
        }

        /// <summary>
        /// Handles renderer focus changes and stale-input updates. It waits ToastDisplayDelay,
        /// returning silently if the window token is cancelled, then flushes all queued toasts on
        /// the UI thread if they may now be shown.
        /// </summary>
        private async void OnCanShowNewToastChanged(object? sender, EventArgs e)
        {
            try
            {
                await Task.Delay(ToastDisplayDelay, _windowClosedCancellationToken);
            }
            catch
            {
                return;
            }

            CheckForSystemInput();
            Dispatcher.UIThread.Post(() =>
            {
                if (CanShowNewToast && _pendingToasts.Count > 0)
                {
                    // A copy is passed before the queue is cleared, because the display runs
                    // asynchronously.
                    _ = DisplayToastsAsync(_pendingToasts.ToList());
                    _pendingToasts.Clear();
                }
            });
        }

        /// <summary>
        /// Requests display of each toast over this window, anchored to its bottom-right corner
        /// with a 15-pixel inset, in the current light or dark theme. The requests run
        /// concurrently, and every failure, including a missing window handle, is only logged.
        /// </summary>
        private async Task DisplayToastsAsync(ICollection<ToastReceivedEventArgs> toastEvents)
        {
            try
            {
                if (toastEvents.Count == 0)
                {
                    return;
                }
                
                var thisWindowHandle = TryGetPlatformHandle()?.Handle ?? throw new InvalidOperationException("Cannot find target window handle");

                if (OperatingSystem.IsMacOS())
                {
                    // On macOS the native pointer is converted to the NSWindow's window number,
                    // which is what the toast request receives.
                    thisWindowHandle = (IntPtr)(MacInterop.AppKit.Window.FromPointer(thisWindowHandle) ?? throw new InvalidOperationException("Could not get NSWindow")).WindowNumber;
                }

                try
                {
                    var toastTasks = new List<Task<bool>>();
                    foreach (var toastEvent in toastEvents)
                    {
                        toastTasks.Add(toastEvent.RequestToastDisplay(thisWindowHandle, AnchorPoint.BottomRight, new NotificationPoint { X = -15, Y = -15 },
                            ActualThemeVariant == ThemeVariant.Dark ? NotificationTheme.Dark : NotificationTheme.Light, CancellationToken.None));
                    }
                    
                    await Task.WhenAll(toastTasks);
                }
                catch (Exception exception)
                {
                    _logger.LogException(exception);
                }
            }
            catch (Exception exception)
            {
                _logger.LogException(exception);
            }
        }

        /// <summary>
        /// Only a change to unavailable shows the memory dialog; becoming available again shows
        /// nothing.
        /// </summary>
        private async void OnRendererRayTracedSunShadowsIsAvailableChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (!((IRendererRayTracedSunShadowsState)sender!).IsAvailable)
            {
                await ShowOutOfMemoryMessageAsync(GeneralSettings.Rendering_RayTracedSunShadowsError_Body);
            }
        }

        private async void OnRendererRayTracedArtificialLightsIsAvailableChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (!((IRendererRayTracedArtificialLightsState)sender!).IsAvailable)
            {
                await ShowOutOfMemoryMessageAsync(GeneralSettings.Rendering_RayTracedArtificialLightsError_Body);
            }
        }

        /// <summary>
        /// Builds a wrapped message with an inline link to the host CAD's performance and memory
        /// documentation, and shows it as a dialog on the UI thread.
        /// </summary>
        private async Task ShowOutOfMemoryMessageAsync(string errorMessage)
        {
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                var text = new FlowingText { BaseText = errorMessage, TextWrapping = TextWrapping.Wrap, LineSpacing = 4 };
                var link = new HyperlinkButton
                {
                    Content = GeneralSettings.Rendering_RayTracedSunShadowsError_Body_Link,
                    NavigateUri = new Uri(ExternalLinks.DocsPerformanceAndMemoryConsiderations(_cadEnvironment.HostCad))
                };
                link.InstallHyperlinkButtonUriNavigation(null, _shellExecutor);
                text.Items.Add(new InlineUIContainer(link));
                var content = new Border { Child = text };
                // The text width follows the border's width, so the text wraps inside the dialog
                // instead of widening it.
                text.Bind(Layoutable.WidthProperty, content.GetObservable(Visual.BoundsProperty, r => r.Width));

                await _applicationState.ShowDialogAsync(GeneralSettings.Rendering_RayTracedSunShadowsError_Title, content, b => b.WithOkButton());
            });
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            // When the window's content license is lost, the renderer area is hidden, which also
            // disables the toolbar bound to its visibility, and the mode is reset. Regaining the
            // license shows the renderer again, and the change is ignored after close.
            if (change.Property == IsWindowContentLicensedProperty)
            {
                if (_closed)
                {
                    return;
                }

                if (!change.GetNewValue<bool>())
                {
                    RendererPlaceholder.IsVisible = false;
                    _ = _applicationState.ResetGuiModeAsync();
                    return;
                }

                RendererPlaceholder.IsVisible = true;
            }
        }

        private void OnRendererUpdateStarting(object? sender, RendererUpdateEventArgs e)
        {
            // Error handling is attached as a continuation that is skipped once the window token
            // is cancelled.
            e.UpdateTask.ContinueWith(HandleRendererUpdateErrors, _windowClosedCancellationToken);
        }

        private void HandleRendererUpdateErrors(Task<UpdateResult> updateTask)
        {
            // The shared handler receives the closed flag, the known-failed key set and the dialog
            // function, so the reporting rules live there.
            SceneUpdateErrorHandling.HandleRendererUpdateErrors(_closed, updateTask, _knownFailedModelKeys, _cadEnvironment, _featureFlagProvider, _logger, _settingsDataProvider, _shellExecutor, StorageProvider, _accountManager, _applicationState.ShowDialogAsync);
        }

        /// <summary>
        /// With the progress overlay visible, a keep-alive scope holds the shutdown until the
        /// overlay closes; then the window closes and the scope is released. Otherwise the window
        /// closes at once.
        /// </summary>
        private void OnShutdownRequested(object? sender, EventArgs e)
        {
            if (_closed)
            {
                return;
            }
            if (_rendererProgressOverlay.IsVisible)
            {
                var kaTag = "RendererWindow.OnShutdownRequested";
                var keepAliveScope = _shutdownManager.BeginKeepAliveScope(kaTag);
                _rendererProgressOverlay.Closed += OnOverlayClosed;

                // Unsubscribes itself, so it runs only once.
                void OnOverlayClosed(object? sender2, EventArgs e2)
                {
                    _rendererProgressOverlay.Closed -= OnOverlayClosed;
                    Close();
                    keepAliveScope.Dispose();
                }
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Decides how closing proceeds. A pending save prompt or trial survey cancels this close
        /// and closes again once it is done; otherwise closing continues and the started renderer
        /// manager is disposed. A keep-alive scope holds shutdown until that follow-up finishes.
        /// </summary>
        protected override void OnClosing(WindowClosingEventArgs e)
        {
            if (e.Cancel || _closed)
            {
                return;
            }

            var keepAliveScope = _shutdownManager.BeginKeepAliveScope(nameof(RendererWindow) + '.' + nameof(OnClosing));

            Task promptTask;
            if (_applicationState.CurrentMode is { SavePromptRequired: true } applicationModeState)
            {
                e.Cancel = true;
                // The flag is set for a user-initiated close. The window closes again unless the
                // prompt completed with Cancel, so a faulted prompt also closes it.
                promptTask = applicationModeState.PromptForUnsavedChangesAsync(!e.IsProgrammatic).ContinueWith(t =>
                {
                    if (t is not { Status: TaskStatus.RanToCompletion, Result: DialogResult.Cancel })
                    {
                        Close();
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            else if (_trialSurveyHandler.IsTrialSurveyPending)
            {
                // If a trial survey is pending we show this window & close the dialog afterwards
                e.Cancel = true;
                // Closes after the survey window finishes, whatever its result.
                promptTask = _trialSurveyHandler.ShowTrialSurveyWindowAsync()
                    .ContinueWith(Close, TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                base.OnClosing(e);
                // Disposes the renderer manager only when the startup task ran to completion; with
                // no startup task there is nothing to dispose.
                promptTask = _rendererStartupTask?.ContinueWith(t => t.Result.DisposeAsync().AsTask(), TaskContinuationOptions.OnlyOnRanToCompletion)?.Unwrap()
                            ?? Task.CompletedTask;
            }

            // The keep-alive is released after the follow-up task ends, whichever branch ran.
            var closingTask = promptTask.ContinueWith(_ => keepAliveScope.Dispose()); // Release keep-alive when closing completes
            // ReSharper disable once MethodSupportsCancellation
            if (!e.Cancel)
            {
                // When the close goes ahead, two full collections run 300 ms apart, after the
                // app's renderer start task has completed.
                closingTask.ContinueWith(async t =>
                {
                    await (EltadorRendererApp.Current?.StartRendererTask ?? Task.CompletedTask);
                    #pragma warning disable MA0159
                    #pragma warning disable MA0136
                    GC.Collect(GC.MaxGeneration);
                    await Task.Delay(300);
                    GC.Collect(GC.MaxGeneration);
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Exit callback registered with the renderer at start. It logs the return code, removes
        /// the CBT hook and posts Close to the UI thread rather than closing here.
        /// </summary>
        private void OnRendererClosed(nint userInfo, int returnCode)
        {
            _logger.LogInformation($"Renderer exited with return code {returnCode}");

            if (OperatingSystem.IsWindows())
            {
                UnhookRendererNativeWindow();
            }

            Dispatcher.UIThread.Post(Close);
        }

        [SupportedOSPlatform("windows")]
        private void UnhookRendererNativeWindow()
        {
            if (_win32Hook != 0)
            {
                User32.UnhookWindowsHookEx(_win32Hook);
                _win32Hook = 0;
            }
        }

        /// <summary>
        /// Releases the native hooks first, then marks the window closed before the base close
        /// logic runs. It then removes strong subscriptions, drops renderer callbacks and raises
        /// Terminated, and finally disposes the mode scope once the mode reset completes.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (OperatingSystem.IsWindows())
            {
                UnhookPinnedWindowEvent();
                UnhookRendererNativeWindow();
            }

            _closed = true;
            base.OnClosed(e);
            EltadorScene.MainSceneRendererUpdateStarting -= OnRendererUpdateStarting;
            _documentExportMonitor.DocumentExportError -= OnDocumentExportError;
            _keyInputHandler.KeyDown -= KeyInputHandler_OnKeyDownAsync;
            _settingsDataProvider.CurrentSettingsData.SettingChanged -= SettingsData_SettingChanged;
            // Ends the renderer's context-menu callback.
            _contextMenuCallbackSubscriptionContext?.Dispose();
            _apiOnBoundingBoxCallback = null;

            Terminated?.Invoke(this, EventArgs.Empty);
            _applicationState.ResetGuiModeAsync().ContinueWith(t =>
            {
                _applicationModeLifetimeScope?.Dispose();
            });
        }

        /// <summary>
        /// Switches to the UI thread; unless the window has closed, it shows the window and an
        /// error dialog naming the failing document.
        /// </summary>
        private void OnDocumentExportError(object? sender, DocumentExportErrorEventArgs e)
        {
            Dispatcher.UIThread.Post(() =>
            {
                if (!_closed)
                {
                    Show();
                    _applicationState.ShowDialogAsync($"{Localization.Feedback.ExportError_Title} - {e.Document.Name}", Localization.Feedback.ExportError_Body, b => b.WithOkButton());
                }
            });
        }

        /// <summary>
        /// Occurs after the custom icon path has been read from the Eltador settings.
        /// When it didn't exist or was empty or the file couldn't be found <see langword="false"/> is returned.
        /// </summary>
        private bool TryGetCustomIcon(out string customIconPath)
        {
            // A missing or empty setting means no custom icon; otherwise the result depends only
            // on whether the file exists.
            string customIconPathSetting = _customIconSetting.Value.Value;

            if (string.IsNullOrEmpty(customIconPathSetting))
            {
                customIconPath = null!;
                return false;
            }

            customIconPath = customIconPathSetting;
            return _fileSystemProvider.Exists(customIconPath);
        }

        /// <summary>
        /// Prepares the context menu each time it opens. With interaction enabled it picks the
        /// hovered item. The select-same-kind entry is shown only for an editable asset with the
        /// select tool active, and for an asset its header is filled asynchronously with the
        /// variant's name. Requery runs on every path, so command states, and with the
        /// disabled-item style their visibility, are refreshed.
        /// </summary>
        private async void ContextMenu_Opened(object? sender, RoutedEventArgs e)
        {
            var topLevel = TopLevel.GetTopLevel((Control)sender!)!;

            // Cancels any lookup still running from a previous opening.
            _contextMenuLoadCts?.Cancel();
            if (ViewModel.Scene is { IsInteractionEnabled: true })
            {
                _contextMenuItem = ViewModel.Scene.MouseOverItem;
            }
            SelectAssetsOfSameKindMenuItem.IsVisible = IsContextMenuItemInteractiveAsset;

            if (!SelectAssetsOfSameKindMenuItem.IsVisible)
            {
                RoutedCommand.InvalidateRequerySuggested(topLevel);
            }
            else if (_contextMenuItem is AssetSceneItem assetItem && ViewModel.Scene != null)
            {
                // The field and the local share one source, and the local's using disposes it when
                // the lookup ends.
                using var cts = _contextMenuLoadCts = new CancellationTokenSource();

                // A loading label shows until the variant data arrives; any failure shows the
                // loading-failed label instead.
                SelectAssetsOfSameKindMenuItem.Header = Miscellaneous.Generic_Loading_Name;
                try
                {
                    var variantStaticData = await ViewModel.Scene.Assets.GetStaticDataAsync(assetItem.VariantId, assetItem.Source, false, _contextMenuLoadCts.Token);
                    cts.Token.ThrowIfCancellationRequested();
                    SelectAssetsOfSameKindMenuItem.Header = string.Format(Localization.Assets.Edit_SelectAllAssetsOfTheSameKind_Button, variantStaticData.GetName(assetItem.VariantId));
                }
                catch (OperationCanceledException) when (cts.IsCancellationRequested)
                {
                }
                catch
                {
                    SelectAssetsOfSameKindMenuItem.Header = Miscellaneous.Generic_LoadingFailed_Name;
                }
                finally
                {
                    RoutedCommand.InvalidateRequerySuggested(topLevel);
                    // Clears the field only if it still holds this lookup's source, leaving a
                    // newer opening's source untouched.
                    Interlocked.CompareExchange(ref _contextMenuLoadCts, null, cts);
                }
            }
        }

        private void SelectMatchingAssets_CanExecute(object? sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsContextMenuItemInteractiveAsset;
        }

        /// <summary>
        /// Adds every scene asset with the same variant as the context item to the selection; for
        /// example, right-clicking one of five chairs of variant 7 selects all five. Errors are
        /// logged and shown in a dialog titled with the menu entry's header.
        /// </summary>
        private async void SelectMatchingAssets_Executed(object? sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var variantId = ((AssetSceneItem)_contextMenuItem!).VariantId;
                ViewModel.Scene?.Assets.SelectedAssets?.AddRange(ViewModel.Scene.Assets.Assets
                    .OfType<AssetSceneItem>().Where(a => a.VariantId == variantId).ToArray());
            }
            catch (Exception exception)
            {
                _logger.LogException(exception);
                await _applicationState.ShowDialogAsync(SelectAssetsOfSameKindMenuItem.Header as string, exception.Message, b => b.WithOkButton());
            }
        }

        private void DeleteSelectedAssets_CanExecute(object? sender, CanExecuteRoutedEventArgs e)
        {
            // Delete needs an editable context asset, a non-empty selection, and any mode except
            // the color and material editor.
            e.CanExecute = IsContextMenuItemInteractiveAsset && ViewModel.Scene?.Assets.SelectedAssets?.Count > 0 &&
                           _applicationState.GuiMode != GuiMode.ColorAndMaterialEditor;
        }

        /// <summary>
        /// Deletes the whole current selection, not only the right-clicked asset.
        /// </summary>
        private void DeleteSelectedAssets_Executed(object? sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ViewModel.Scene.Assets.InteractiveAssetDelete(ViewModel.Scene.Assets.SelectedAssets);
            }
            catch (Exception exception)
            {
                _logger.LogException(exception);
                _applicationState.ShowDialogAsync(Miscellaneous.Generic_DeleteSelection_Button, exception.Message, b => b.WithOkButton());
            }
        }

        /// <summary>
        /// BIM data is not offered in site-context and color/material editor modes.
        /// </summary>
        private void ShowBimData_CanExecute(object? sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _applicationState.GuiMode is not (GuiMode.SiteContext or GuiMode.ColorAndMaterialEditor);
        }

        /// <summary>
        /// Enters BIM mode and, if the left panel then holds a BIM panel and the context item is
        /// CAD geometry, selects that item in the panel; failures are only logged.
        /// </summary>
        private async void ShowBimData_Executed(object? sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Refreshes the scene's interaction state before the mode switch.
                ViewModel.Scene?.RefreshInteractionModeState();

                if (await _applicationState.TryEnterGuiModeAsync(GuiMode.Bim)
                    && BimPanel?.ViewModel is { } bimPanelViewModel
                    && _contextMenuItem is CadGeometryItem geometryItem)
                {
                    await bimPanelViewModel.SelectAsync(geometryItem);
                }
            }
            catch (Exception exception)
            {
                _logger.LogException(exception);
            }
        }

        public static RoutedCommand ToggleViewManagementCommand { get; }


        #region Dynamically created controls

        /// <summary>
        /// These properties find the mode panels in the left decorator by type, giving null when
        /// another mode's panel, or none, is shown.
        /// </summary>
        private Views.Bim.BimPanel? BimPanel => GetRendererPanel(RendererWindowHostPanelOrientation.Left)?.Child as Views.Bim.BimPanel;

        private SiteContextPanel? SiteContextPanel => GetRendererPanel(RendererWindowHostPanelOrientation.Left)?.Child as SiteContextPanel;

        /// <summary>
        /// True only with interaction enabled, the select tool active, and a non-read-only asset as
        /// the context item.
        /// </summary>
        public bool IsContextMenuItemInteractiveAsset =>
            ViewModel.Scene is { IsInteractionEnabled: true, Assets.ActiveTool: AssetInteractionTool.Select } &&
            _contextMenuItem is AssetSceneItem { IsReadOnly: false };

        public static RoutedCommand TakeScreenshotCommand { get; }

        public static RoutedCommand HideSiteContextElementsCommand { get; }

        public static RoutedCommand ShowBimDataCommand { get; }

        public static RoutedCommand SelectMatchingAssetsCommand { get; }

        public static RoutedCommand DeleteSelectedAssetsCommand { get; }


        #endregion

        public EltadorWindow Window => this;

        public Panel RendererPanel => RendererPlaceholder;

        /// <summary>
        /// Screen pixel rectangle of the renderer area: the placeholder bounds scaled by
        /// DesktopScaling and shifted by the screen position of the window's client origin.
        /// Example: bounds (0, 48, 1000, 700) at scaling 1.5 become (0, 72, 1500, 1050), and with
        /// the origin at (100, 200) the result is (100, 272, 1500, 1050).
        /// </summary>
        public PixelRect RendererScreenGeometry
        {
            get
            {
                var padding = VisualRoot!.PointToScreen(default);
                return PixelRect.FromRect(RendererPlaceholder.Bounds, DesktopScaling).Translate((PixelVector)padding);
            }
        }

        /// <summary>
        /// Size a panel's content asks for: its ideal size when the app provides one, otherwise its
        /// desired size; an empty panel counts as zero.
        /// </summary>
        private static Size ChildSize(Decorator panel) => panel.Child == null ? default : EltadorApp.GetIdealSize(panel.Child) ?? panel.Child.DesiredSize;

        /// <summary>
        /// Keeps the window large enough for the toolbar, the renderer's minimum and the open
        /// panels; it runs on layout of both the dock panel and the bottom panel.
        /// </summary>
        private void DockPanel_LayoutUpdated(object? sender, EventArgs e)
        {
            var leftPanelSize = ChildSize(LeftPanel);
            var rightPanelSize = ChildSize(RightPanel);
            var bottomPanelSize = ChildSize(BottomPanel);

            // Example: renderer minimum 500, left 300, right 250 and bottom 800 give max(800,
            // 1050) = 1050.
            var minW = Math.Max(bottomPanelSize.Width, RendererPlaceholder.MinWidth + leftPanelSize.Width + rightPanelSize.Width);

            // Example: toolbar 48 + renderer minimum 500 + bottom 200 = 748.
            var minH = Toolbar.DesiredSize.Height + RendererPlaceholder.MinHeight + bottomPanelSize.Height;

            MinHeight = minH;
            Toolbar.MinWidth = MinWidth = minW;

            // Only the width is enlarged directly; the height relies on MinHeight alone.
            if (Width < MinWidth)
            {
                Width = MinWidth;
            }
        }

        
    }
}
