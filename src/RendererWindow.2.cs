/*
 * Hosts the embedded renderer in an Avalonia window. The constructor resolves services from
 * AvaloniaContext.Current and subscribes to them, mostly through weak handlers.
 * ConnectToCadAndRendererAsync then acquires a license session, starts the renderer and the CAD
 * rendering session together, and replaces the loading panel with the renderer control. Each
 * GUI-mode change opens a new lifetime scope, and that scope's panels and overlays fill the left,
 * bottom and right decorators. Keyboard shortcuts, routed commands and the renderer's context menu
 * act on the shared application state, the scene view model and _contextMenuItem. On Windows the
 * window is pinned to the host CAD window through its owner handle and native hooks, and closing
 * is delayed while a shutdown keep-alive scope covers save prompts, surveys and renderer disposal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using Microsoft.Extensions.Configuration;

using Autofac;
using Autofac.Core;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Primitives.PopupPositioning;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Threading;

using log4net;

using Eltador.Accounts.Services;
using Eltador.AvaloniaTheme;
using Eltador.AvaloniaTheme.WindowsInterop;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.Bim;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.Feedback.Adapter;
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
using Eltador.Versioning.Adapter;
using Eltador.ViewModels;
using Eltador.ViewModels.Assets;
using Eltador.ViewModels.Collaboration;
using Eltador.ViewModels.Licensing;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.Renderer.Help;
using Eltador.ViewModels.RendererAssetLibrary;
using Eltador.ViewModels.ViewManagement;
using Eltador.Views;
using Eltador.Views.Assets;
using Eltador.Views.Bim;
using Eltador.Views.Feedback;
using Eltador.Views.Help;
using Eltador.Views.Licensing;
using Eltador.Views.RendererInput;
using Eltador.Views.SiteContext;

using static Eltador.AvaloniaTheme.WindowsInterop.User32;
using static Eltador.Views.AvaloniaContext;

using CadGeometryItem = Eltador.ViewModels.CadGeometryItem;
using HyperlinkButton = Eltador.AvaloniaTheme.HyperlinkButton;
using Eltador.WebServices.Adapters.Core;

namespace Eltador.RendererHost;

[LicenseRequired(ManualRegistration = true)]
public partial class RendererWindow : EltadorStoredStateWindow, IWeakSubscriptionLifetime, IRendererWindow
{
    /// <summary>
    /// Style class added to LoadingProgress while the renderer converges. Startup adds it while
    /// waiting for the renderer to become idle and removes it in a finally block; the
    /// export-progress handler also adds it when an export finishes.
    /// </summary>
    public const string ProgressConvergingName = "Converging";

    /// <summary>
    /// Assigned inside ConnectToCadAndRendererAsync once the renderer startup task completes.
    /// Because of the null! initializer, reading it earlier gives null despite the non-nullable
    /// type.
    /// </summary>
    public EltadorRendererManager EltadorRendererManager { get; private set; } = null!;

    /// <summary>
    /// Null until startup has the session, and set back to null when the window-closed token is
    /// canceled. On Windows it holds the unpinning wrapper, not the raw session.
    /// RetryEngageLicenseAsync uses its null state to choose between a license check and a full
    /// reconnect.
    /// </summary>
    public ICadRenderingSession? RenderingSession { get; private set; }

    /// <summary>
    /// Check for if, in the middle of a deep call stack in this window, an operation that would unpin this window
    /// is temporarily required. Use this RAII pattern with a <c>using</c> declaration in the right place in your code.
    /// Then drop the <see cref="IDisposable"/> value or displose it, when you are done with the operation.
    /// This will restore the pinned window state.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public IDisposable BeginWindowUnpinScope() => new WindowUnpinScope(this);

    new private const string DefaultIconPath = "avares://Eltador.AvaloniaTheme/Resources/eltador.ico";

    /// <summary>
    /// Falls back to the bundled resource when no custom icon path is configured or the configured
    /// file does not exist.
    /// </summary>
    public string IconPath => TryGetCustomIcon(out var customIconPath) ? customIconPath : DefaultIconPath;

    public event EventHandler? Terminated;

    public EltadorWindow Window => this;

    public Panel RendererPanel => RendererPlaceholder;

    /// <summary>
    /// Converts the placeholder's DIP bounds to screen pixels. The rectangle is scaled by
    /// DesktopScaling and then shifted by the screen position of the visual root's origin. Example:
    /// bounds (10,40,800,600) at scaling 1.5 with the root at screen (100,200) become
    /// (15,60,1200,900) and then (115,260,1200,900).
    /// </summary>
    public PixelRect RendererScreenGeometry {
        get {
            var position = VisualRoot!.PointToScreen(default);
            return PixelRect.FromRect(RendererPlaceholder.Bounds, DesktopScaling).Translate((PixelVector)position);
        }
    }

    /// <summary>
    /// This and SiteContextPanel both read the left decorator's child, so each is null unless the
    /// left panel currently holds a control of that type.
    /// </summary>
    private BimPanel? BimPanel => GetRendererPanel(RendererWindowHostPanelOrientation.Left)?.Child as BimPanel;

    private SiteContextPanel? SiteContextPanel => GetRendererPanel(RendererWindowHostPanelOrientation.Left)?.Child as SiteContextPanel;

    /// <summary>
    /// Also serves as DataContext. It is assigned in the constructor before InitializeComponent, so
    /// it is already set when the XAML loads.
    /// </summary>
    public RendererWindowViewModel ViewModel { get; }

    /// <summary>
    /// Indicates whether the item currently referenced by <see cref="_contextMenuItem"/> is an interactive asset.
    /// </summary>
    public bool IsContextMenuItemInteractiveAsset => ViewModel.Scene is { IsInteractionEnabled: true, Assets.ActiveTool: Eltador.ViewModels.RendererAssetLibrary.AssetInteractionTool.Select }
        && _contextMenuItem is AssetSceneItem { IsReadOnly: false };

    /// <summary>
    /// Contains the known failed models.
    ///
    /// We only want to log a failing model once.
    /// Failing models are identified by the scene item's <see cref="Eltador.ViewModels.SceneItemKey"/>
    /// </summary>
    /// <remarks>
    /// Note that, by using the scene item's key, mesh updates of known-bad scene items will not be logged.
    /// </remarks>
    private readonly HashSet<object> _knownFailedModelKeys = [];

    /// <summary>
    /// Defines:
    /// - The scene item to which the current context menu belongs.
    /// - Whether the current context menu is still valid.
    /// </summary>
    /// <remarks>
    /// Set by <see cref="SelectionApi_OnContextMenuOpen"/> and may be updated by other context menu users at any time.
    /// <br />
    /// If it is null, no context menu is currently open.
    /// </remarks>
    private InteractiveSceneItem? _contextMenuItem;

    /// <summary>
    /// Cancellation token source for the context menu. Prevents multiple asynchronous continuations of GetStaticDataAsync.
    /// </summary>
    private CancellationTokenSource? _contextMenuLoadCts;
    /// <summary>
    /// Subscription token that RegisterContextMenuOpenCallback fills through its ref argument.
    /// OnClosed disposes it to end the native context-menu callback.
    /// </summary>
    private IDisposable? _contextMenuCallbackSubscriptionContext;

    /// <summary>
    /// Set in OnClosed. Posted UI work and OnClosing check it, so nothing acts on a window that has
    /// already closed.
    /// </summary>
    private bool _closed;

    /// <summary>
    /// Started by ConnectToCadAndRendererAsync. OnClosing disposes the resulting manager only if
    /// this task ran to completion.
    /// </summary>
    private Task<EltadorRendererManager>? _rendererStartupTask;
    /// <summary>
    /// The hook delegates are kept in fields so the garbage collector cannot reclaim them while
    /// native hooks still call them. The IntPtr fields hold the hook handles and are zero when no
    /// hook is installed.
    /// </summary>
    private HookProcedure? _win32HookDelegate;
    private IntPtr _win32Hook;

    /// <summary>
    /// Owner-window destroy hook used while pinned. UpdatePinnedState installs it and
    /// UnhookPinnedWindowEvent removes it.
    /// </summary>
    private WinEventProc? _win32OwnerHookDelegate;
    private IntPtr _win32OwnerHook;

    /// <summary>
    /// Nesting depth of live WindowUnpinScope instances. Only the change from 0 to 1 and back to 0
    /// alters the pinned state.
    /// </summary>
    private int _unpinDepth;

    /// <summary>
    /// Is canceled when this <see cref="RendererWindow"/> is closed.
    /// </summary>
    private CancellationToken _windowClosedCancellationToken;

    /// <summary>
    /// The source and task of the license check in progress. They are read and replaced only under
    /// _activeLicenseCheckLock, so a newer PerformLicenseCheckAsync call can cancel an older one
    /// and wait for it.
    /// </summary>
    private CancellationTokenSource? _activeLicenseCheckCts;
    private readonly Lock _activeLicenseCheckLock = new();
    private Task? _beginLicenseSessionTask;

    private readonly IEltadorApiInstanceProvider _eltadorApiInstanceProvider;
    private readonly IEltadorInstance _eltador;
    /// <summary>
    /// The Autofac context the window was resolved from. A new lifetime scope is begun from it for
    /// each GUI mode.
    /// </summary>
    private readonly ILifetimeFactoryComponentContext _avaloniaComponentContext;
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
    private readonly ISelectionState _selectionState;
    private readonly IShutdownManager _shutdownManager;
    private readonly IRendererProgressOverlay _rendererProgressOverlay;
    private readonly IRendererRayTracedSunShadowsState _rendererRayTracedSunShadowsState;
    private readonly IRendererRayTracedArtificialLightsState _rendererRayTracedArtificialLightsState;
    private readonly ShellExecutor _shellExecutor;
    private readonly TrialSurveyHandler _trialSurveyHandler;
    private readonly IToastNotificationService _toastNotificationService;
    private readonly TakeScreenshotIntoDocumentCommand _takeScreenshotIntoDocumentCommand;
    private readonly IChaosSessionManager _sessionManager;
    private readonly IChaosAccountManager _accountManager;
    private readonly ILicenseExpirationChecker _licenseExpirationChecker;
    private readonly ICustomerSatisfactionSurveyProvider _customerSatisfactionSurveyProvider;
    /// <summary>
    /// Receives this window together with the session result of every BeginSessionAsync attempt,
    /// whether it succeeded or not.
    /// </summary>
    private readonly ManualWindowLicense _windowLicense;
    private readonly IFeatureFlagProvider _featureFlagProvider;

    /// <summary>
    /// Lifetime scope of the current GUI mode. It is replaced on each mode change, and the previous
    /// scope is disposed only after the new mode's panels exist. It is disposed once more after
    /// closing resets the mode.
    /// </summary>
    private ILifetimeScope? _applicationModeLifetimeScope;
    /// <summary>
    /// Keeps the delegate handed to the native bounding-box API reachable for as long as the API
    /// may call it; OnClosed clears it.
    /// </summary>
    private EltadorAPI.BoundingBoxCallbackProc? _apiOnBoundingBoxCallback;

    public static RoutedCommand ToggleViewManagementCommand { get; } = new("ViewManagement", new KeyGesture(Key.F));

    /// <summary>
    /// Static, so the gesture that UpdateHotkeys assigns is shared by every RendererWindow in the
    /// process, and the last window to update it wins.
    /// </summary>
    public static RoutedCommand TakeScreenshotCommand { get; } = new("TakeScreenshot");
    public static RoutedCommand HideSiteContextElementsCommand { get; } = new("HideSiteContextElements");
    public static RoutedCommand ShowBimDataCommand { get; } = new("ShowBimData");
    public static RoutedCommand SelectMatchingAssetsCommand { get; } = new("SelectMatchingAssets");
    public static RoutedCommand DeleteSelectedAssetsCommand { get; } = new("DeleteSelectedAssets");

    /// <summary>
    /// Every dependency comes from AvaloniaContext.Current, so this constructor only works while
    /// that context is set up. Order matters in two places. ViewModel becomes the DataContext
    /// before InitializeComponent. The toolbar, loading panel and icon are touched only after
    /// InitializeComponent has filled their fields.
    /// </summary>
    [Obsolete("Do not construct this object directly. Resolve it from an AutoFac container instead.", true)]
    public RendererWindow() : base(AvaloniaContext.Current.Resolve<WindowStateStore>())
    {
        CloseOnEscape = false;
        _avaloniaComponentContext = AvaloniaContext.Current;
        AvaloniaContext.Current.Resolve(out _logger);
        AvaloniaContext.Current.Resolve(out _eltadorApiInstanceProvider);
        AvaloniaContext.Current.Resolve(out _eltador);
        AvaloniaContext.Current.Resolve(out _sessionManager);
        AvaloniaContext.Current.Resolve(out _accountManager);
        AvaloniaContext.Current.Resolve(out _licenseExpirationChecker);
        AvaloniaContext.Current.Resolve(out _windowLicense);

        AvaloniaContext.Current.Resolve(out IChaosAccountManager chaosAccountManager);
        // Subscriptions made with WeakEventHandler.Build and PropertyChangedWeakEventManager take
        // this window as the lifetime owner. Each Build call also receives the matching
        // unsubscribe action for the service event.
        chaosAccountManager.StateChanged += WeakEventHandler.Build<AccountStateChangedEventArgs>(OnAccountStateChanged, this, h => chaosAccountManager.StateChanged -= h);
        AvaloniaContext.Current.Resolve(out _customerSatisfactionSurveyProvider);
        AvaloniaContext.Current.Resolve(out _featureFlagProvider);
        AvaloniaContext.Current.Resolve(out _applicationState);
    
        _applicationState.GuiModeChanged += WeakEventHandler.Build<GuiModeChangedEventArgs>(ApplicationModeState_OnGuiModeChanged, this, h => _applicationState.GuiModeChanged -= h);

        AvaloniaContext.Current.Resolve(out _apiCaptureState);
        AvaloniaContext.Current.Resolve(out _takeScreenshotIntoDocumentCommand);
        AvaloniaContext.Current.Resolve(out _miniMapState);

        AvaloniaContext.Current.Resolve(out _helpPanelFactory);
        AvaloniaContext.Current.Resolve(out _helpPanelState);
        // Only IsExpanded changes are forwarded. HelpPanelState_OnIsExpandedChanged then shows or
        // clears the right panel.
        PropertyChangedWeakEventManager.AddHandler(_helpPanelState, HelpPanelState_OnIsExpandedChanged, this, [nameof(HelpPanelState.IsExpanded)]);

        AvaloniaContext.Current.Resolve(out _cameraProjectionState);
        AvaloniaContext.Current.Resolve(out _keyInputHandler);
        AvaloniaContext.Current.Resolve(out _preInitCommandCollector);
        AvaloniaContext.Current.Resolve(out _eltadorWindowCaptionManager);

        PropertyChangedWeakEventManager.AddHandler(_eltadorWindowCaptionManager, EltadorWindowCaptionManager_BrandedCaptionChanged, this, [nameof(IEltadorWindowCaptionManager.BrandedCaption)]);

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

        AvaloniaContext.Current.Resolve(out _rendererRayTracedSunShadowsState);
        PropertyChangedWeakEventManager.AddHandler(_rendererRayTracedSunShadowsState, OnRendererRayTracedSunShadowsIsAvailableChanged, this, [nameof(IRendererRayTracedSunShadowsState.IsAvailable)]);
        AvaloniaContext.Current.Resolve(out _rendererRayTracedArtificialLightsState);
        PropertyChangedWeakEventManager.AddHandler(_rendererRayTracedArtificialLightsState, OnRendererRayTracedArtificialLightsIsAvailableChanged, this, [nameof(IRendererRayTracedArtificialLightsState.IsAvailable)]);

        // Resolved with this window as its Visual parameter, so each window gets its own
        // screenshot command instance.
        _takeScreenshotCommand = AvaloniaContext.Current.Resolve<TakeScreenshotCommand>(TypedParameter.From<Visual>(this));

        DataContext = ViewModel = AvaloniaContext.Current.Resolve<RendererWindowViewModel>();
        // Strong subscription to a static event. It is removed in the finally block of
        // ConnectToCadAndRendererAsync and again in OnClosed, so only updates that start before
        // startup finishes are routed to this window.
        EltadorScene.MainSceneRendererUpdateStarting += OnRendererUpdateStarting;
        ((ObservableObject)ViewModel).PropertyChanged += OnViewModelPropertyChanged;
        InitializeComponent();

        // The expander starts from the static _isToolbarExpanded, and every later toggle writes
        // back to it, so the next window opens with the last state used.
        Toolbar.ExpanderButton.IsChecked = _isToolbarExpanded;
        Toolbar.ExpanderButton.GetObservable(ToggleButton.IsCheckedProperty).Subscribe(b => _isToolbarExpanded = b == true);
        LoadingPanel.DataContext = AvaloniaContext.Current.Resolve<LoadingPanelViewModel>();
        // Strong subscription, removed in OnClosed together with the settings subscription below.
        _keyInputHandler.KeyDown += KeyInputHandler_OnKeyDownAsync;
        Title = _eltadorWindowCaptionManager.BrandedCaption;
        var settingsData = AvaloniaContext.Current.Resolve<ISettingsDataProvider>().CurrentSettingsData;
        _customIconSetting = settingsData.GetSetting<CustomIconFile>();
        // Runs only after _customIconSetting is assigned, because IconPath reads it. The handler
        // registered next reloads the icon whenever the setting's value changes.
        LoadIcon();
        PropertyChangedWeakEventManager.AddHandler(_customIconSetting, OnCustomIconSettingChanged, this, [nameof(ISetting<CustomIconFile>.Value)]);
        _shutdownManager.ShutdownRequested += WeakEventHandler.Build<EventArgs>(OnShutdownRequested, this, h => _shutdownManager.ShutdownRequested -= h);

        _settingsDataProvider.CurrentSettingsData.SettingChanged += SettingsData_SettingChanged;
        // Registers the screenshot hotkey from the current settings. SettingsData_SettingChanged
        // repeats this whenever either hotkey setting changes.
        UpdateHotkeys();
    }

    /// <summary>
    /// True only while a shutdown is requested and either the progress overlay is visible or the
    /// current mode needs a save prompt. Outside a shutdown it is always false.
    /// </summary>
    public override bool KeepTopmost => (_rendererProgressOverlay.IsVisible ||
        _applicationState.CurrentMode is { SavePromptRequired: true }) &&
        _shutdownManager.IsShutdownRequested;

    /// <summary>
    /// A new scene starts with an empty known-failed set, so its model failures are reported again.
    /// The lock is the same one HandleRendererUpdateErrors takes from its task continuation.
    /// </summary>
    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(RendererWindowViewModel.Scene))
            return;

        lock (_knownFailedModelKeys)
            _knownFailedModelKeys.Clear();
    }

    /// <summary>
    /// Subscribed only during renderer startup. While an export reports progress, the value is
    /// halved so the export fills the first half of the bar; for example, 0.6 shows as 0.3 with the
    /// export's message. When the progress becomes null, the label switches to the renderer start
    /// text and the bar gets the converging class.
    /// </summary>
    private void OnViewModelExportProgressChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(RendererWindowViewModel.ExportProgress))
            return;

        if (ViewModel.ExportProgress is { } exportProgress)
        {
            LoadingState.Text = exportProgress.Item2;
            LoadingProgress.Value = exportProgress.Item1 * 0.5;
            return;
        }

        LoadingState.Text = Localization.Commands.Start_Progress_Renderer_Name;
        LoadingProgress.Classes.Add(ProgressConvergingName);
    }

    /// <exception cref="InvalidOperationException">
    /// Throws if the renderer has not yet started.
    /// </exception>
    public Task TakeScreenshotIntoDocumentAsync()
    {
        // The loading panel stays visible from the start of startup until the renderer is idle, so
        // its visibility is used to detect that the renderer has not started.
        if (LoadingPanel.IsVisible)
            throw new InvalidOperationException("Eltador has not finished loading.");

        return _takeScreenshotIntoDocumentCommand.TakeScreenshotAsync();
    }

    /// <returns>
    /// A task yielding <see langword="true"/> if there are no unsaved changes or the prompt was not cancelled. Otherwise, <see langword="false"/>.
    /// </returns>
    public async Task<bool> PromptForUnsavedChangesAsync()
    {
        var currentMode = _applicationState.CurrentMode;

        // Returns true without prompting when there is no current mode or the mode needs no
        // prompt. Otherwise only a Cancel result from the prompt gives false.
        return currentMode is not { SavePromptRequired: true } ||
               await currentMode.PromptForUnsavedChangesAsync(notifyUser: true) != DialogResult.Cancel;
    }

    private void OnCustomIconSettingChanged(object? sender, PropertyChangedEventArgs e) => LoadIcon();

    private void LoadIcon()
    {
        // A file URI means a custom icon on disk. If loading it throws, the failure is logged and
        // the default avares URI is used instead. That URI is opened from the embedded resources
        // through AssetLoader below.
        var path = IconPath;
        var uri = new Uri(path);
        if (uri.IsFile)
        {
            try
            {
                Icon = new WindowIcon(path);
                return;
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, $"Failed to load custom icon from '{path}'. Reverting to default icon.", LogLevel.Warning);
                uri = new Uri(DefaultIconPath);
            }
        }

        using var stream = AssetLoader.Open(uri);
        Icon = new WindowIcon(stream);
    }

    /// <summary>
    /// The focused element is passed as sender, so typing in a TextBox is not treated as a
    /// shortcut. Handled reports whether HandleKeyDown consumed the key.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        e.Handled = HandleKeyDown(FocusManager?.GetFocusedElement(), e.PhysicalKey);
    }

    /// <summary>
    /// Keys reported by KeyInputHandler go through the same dispatch as window key events. The
    /// handled result is not used here.
    /// </summary>
    private void KeyInputHandler_OnKeyDownAsync(object? sender, KeyInputEventArgs e)
    {
        HandleKeyDown(sender, e.Key);
    }

    /// <summary>
    /// Only the two screenshot-hotkey settings and the topmost setting are acted on; every other
    /// setting change is ignored. Pinning applies only on Windows.
    /// </summary>
    private void SettingsData_SettingChanged(object? sender, SettingChangedEventArgs e)
    {
        if (e.SettingType == typeof(ScreenshotHotKeyModifierKeys) ||
            e.SettingType == typeof(ScreenshotHotKeyPurePhysicalKey))
        {
            UpdateHotkeys();
        }

        if (e.SettingType == typeof(KeepEltadorWindowTopmost))
        {
            if (OperatingSystem.IsWindows())
                UpdatePinnedState();
        }
    }

    /// <summary>
    /// Both settings are stored as ints and cast to the enums. A key of None clears the gesture.
    /// Otherwise the key is subscribed with KeyInputHandler and the gesture is built from the key's
    /// QWERTY equivalent plus the modifiers. If subscribing throws, the error is logged and the
    /// previous gesture stays in place.
    /// </summary>
    private void UpdateHotkeys()
    {
        var modifierKeys = (KeyModifiers)_settingsDataProvider.CurrentSettingsData.GetValue<ScreenshotHotKeyModifierKeys, int>();
        var keyValue = (PhysicalKey)_settingsDataProvider.CurrentSettingsData.GetValue<ScreenshotHotKeyPurePhysicalKey, int>();

        if (keyValue != PhysicalKey.None)
        {
            try
            {
                _keyInputHandler.SubscribeToKey(keyValue);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Failed to register screenshot hotkey with renderer.", LogLevel.Error);
                return;
            }

            TakeScreenshotCommand.Gesture = new KeyGesture(keyValue.ToQwertyKey(), modifierKeys);
        }
        else
        {
            TakeScreenshotCommand.Gesture = null;
        }
    }

    /// <summary>
    /// Returns true when the key was consumed. Nothing is handled in Help mode or while a TextBox
    /// is the sender. Letter keys toggle their GUI mode; N does so only while the
    /// building-performance toolbar button is visible. H toggles the help panel and M toggles the
    /// minimap. Any other key goes first to the current mode, then to Escape handling,
    /// favorite-view navigation and the screenshot hotkey.
    /// </summary>
    private bool HandleKeyDown(object? sender, PhysicalKey key)
    {
        if (_applicationState.GuiMode is GuiMode.Help || (sender is TextBox))
        {
            return false;
        }

        switch (key)
        {
            case PhysicalKey.B:
                // The returned task is discarded. ToggleGuiModeAsync reports closed or
                // inaccessible documents itself.
                _ = ToggleGuiModeAsync(GuiMode.Bim);
                break;
            case PhysicalKey.C:
                _ = ToggleGuiModeAsync(GuiMode.Issue);
                break;
            case PhysicalKey.V:
                _ = ToggleGuiModeAsync(GuiMode.Settings);
                break;
            case PhysicalKey.F:
                _ = ToggleGuiModeAsync(GuiMode.ViewManagement);
                break;
            case PhysicalKey.L:
                _ = ToggleGuiModeAsync(GuiMode.Assets);
                break;
            case PhysicalKey.N when Toolbar.GuiModeBuildingPerformance.IsVisible:
                _ = ToggleGuiModeAsync(GuiMode.BuildingPerformance);
                break;
            case PhysicalKey.O:
                _ = ToggleGuiModeAsync(GuiMode.SiteContext);
                break;
            case PhysicalKey.J:
                _ = ToggleGuiModeAsync(GuiMode.ProjectSettings);
                break;
            case PhysicalKey.H:
                _helpPanelState.IsExpanded = !_helpPanelState.IsExpanded;
                break;
            case PhysicalKey.M:
                // In orthographic mode M is consumed without toggling the minimap.
                if (_cameraProjectionState.IsInOrthographicMode)
                {
                    return true;
                }
                _miniMapState.IsMiniMapActive = !_miniMapState.IsMiniMapActive;
                break;
            default:
                // The current mode handles unmapped keys first; a key it accepts goes no further.
                if (_applicationState.CurrentMode?.TryHandleInput(key) == true)
                    return true;

                if (key == PhysicalKey.Escape)
                {
                    // Escape first stops a capture that is in progress. Only when nothing was
                    // capturing does it reset the GUI mode.
                    if (TryStopCapturing())
                    {
                        return true;
                    }

                    _ = _applicationState.ResetGuiModeAsync();
                }
                else if (key == PhysicalKey.PageUp || (_keyInputHandler.IsNumLockOff() && key == PhysicalKey.NumPad9))
                {
                    // PageUp, or NumPad9 with Num Lock off, moves to the previous favorite view.
                    // PageDown, or NumPad3 with Num Lock off, moves to the next one. Failures are
                    // only logged, through a continuation that runs only when the task faults.
                    _favoriteViewSelector.NavigateToPreviousFavoriteViewAsync().ContinueWith(t => _logger.LogException(t.Exception!),
                        TaskContinuationOptions.OnlyOnFaulted);
                }
                else if (key == PhysicalKey.PageDown || (_keyInputHandler.IsNumLockOff() && key == PhysicalKey.NumPad3))
                {
                    _favoriteViewSelector.NavigateToNextFavoriteViewAsync().ContinueWith(t => _logger.LogException(t.Exception!),
                        TaskContinuationOptions.OnlyOnFaulted);
                }
                else if (TakeScreenshotCommand.Gesture is { Key: var hotkeyKey, KeyModifiers: var hotkeyModifiers }
                    && key.ToQwertyKey() == hotkeyKey
                    && _keyInputHandler.GetModifiers() == hotkeyModifiers
                    && TakeScreenshotCommand.CanExecute(null, this))
                {
                    // This branch runs when the key's QWERTY form equals the gesture key, the
                    // current modifiers match exactly and the command can run. For example, with
                    // the gesture Ctrl+P, pressing P while holding Ctrl and Shift does not match.
                    TakeScreenshotCommand.Execute(null, this);
                    return true;
                }
                else
                {
                    // Unmatched keys are reported as not handled.
                    return false;
                }
                break;
        }
        return true;
    }

    private void HelpPanelState_OnIsExpandedChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The right decorator holds only the help panel in this code. Collapsing clears it and
        // hides it.
        if (_helpPanelState.IsExpanded)
        {
            ShowHelpPanel();
        }
        else
        {
            CloseRendererPanel(RendererWindowHostPanelOrientation.Right);
        }
    }

    private void ShowHelpPanel()
    {
        // A new HelpPanel comes from the factory on every show, because closing sets the
        // decorator's child to null.
        ShowRendererPanel(
            panel => panel.Child = _helpPanelFactory(),
            RendererWindowHostPanelOrientation.Right);
    }

    private void EltadorWindowCaptionManager_BrandedCaptionChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The title is set through the UI dispatcher, so the handler works no matter which thread
        // raises the notification.
        Dispatcher.UIThread.InvokeAsync(() => Title = _eltadorWindowCaptionManager.BrandedCaption);
    }

    /// <summary>
    /// Enters the requested mode unless it is already active; pressing the same mode again resets
    /// it. A closed or inaccessible document is reported in a dialog titled with the mode label.
    /// When the exception carries no document, only a critical log entry is written. Other
    /// exceptions are not caught here.
    /// </summary>
    private async Task ToggleGuiModeAsync(GuiMode guiMode)
    {
        try
        {
            if (_applicationState.GuiMode != guiMode)
            {
                await _applicationState.TryEnterGuiModeAsync(guiMode);
            }
            else
            {
                await _applicationState.ResetGuiModeAsync();
            }
        }
        catch (Exception ex) when(ex is DocumentClosedException or DocumentInaccessibleException)
        {
            var document = (ex as DocumentClosedException)?.Document ?? (ex as DocumentInaccessibleException)?.Document;
            if (document is null)
            {
                _logger.LogCritical("Document source is null. Eltador was started without a document?");
                return;
            }

            ShowDocumentClosedMessageBox(GuiModeTextConverter.GetModeLabel(guiMode));
        }
    }

    private bool TryStopCapturing()
    {
        // Only the five listed in-progress capture states count. If the capture API is
        // unavailable, the method returns false, so Escape falls back to resetting the mode.
        var state = _apiCaptureState.State;

        if (state is CaptureStates.Requested or CaptureStates.Queued or CaptureStates.Converting or CaptureStates.Writing or CaptureStates.Finalizing)
        {
            // The API scope is disposed when the method returns, so the capture API is used only
            // inside it.
            using var api = _eltador.BeginApiScope();

            if (api.TryGetCaptureApi(out var captureApi))
            {
                captureApi.StopCapturing();
                return true;
            }
        }

        return false;
    }

    private void ShowDocumentClosedMessageBox(string title)
    {
        Activate();
        _ = _applicationState.ShowDialogAsync(
            header: title,
            body: Miscellaneous.Error_DocumentClosed_Body,
            footerBuilderAction: b => b.WithOkButton(),
            icon: null);
    }

    /// <summary>
    /// Must run on the UI thread. The new scope is tagged with the new GuiMode and, when a mode
    /// object exists, also receives that mode's service registrations. The old scope is disposed in
    /// finally, after the new mode's panels and overlays are created, so the old mode's components
    /// live until they are replaced, even if an exception escapes.
    /// </summary>
    private void ApplicationModeState_OnGuiModeChanged(object? sender, GuiModeChangedEventArgs e)
    {
        Dispatcher.UIThread.VerifyAccess();

        var oldModeLifetimeScope = _applicationModeLifetimeScope;
        _applicationModeLifetimeScope = _applicationState.CurrentMode != null
            ? _avaloniaComponentContext.BeginLifetimeScope(e.NewMode, _applicationState.CurrentMode.RegisterModeServices)
            : _avaloniaComponentContext.BeginLifetimeScope(e.NewMode);
        try
        {
            OnGuiModeChanged(e, _applicationModeLifetimeScope);
        }
        finally
        {
            oldModeLifetimeScope?.Dispose();
        }
    }

    /// <summary>
    /// Init, Help and any mode without a mode object clear the left and bottom panels; the right
    /// panel is left to the help state. Every other mode creates overlays and panels from the new
    /// scope, closes each side it does not supply, fills the sides it does, and then shows the
    /// overlay windows. Any exception becomes an error dialog titled with the mode label, using the
    /// exception's user-friendly message when it has one and a generic text otherwise.
    /// </summary>
    private void OnGuiModeChanged(GuiModeChangedEventArgs e, ILifetimeScope modeLifetimeScope)
    {
        try
        {
            switch (e.NewMode)
            {
                case GuiMode.Init:
                case GuiMode.Help:
                // Catches any remaining mode that has no mode object, so the default branch never
                // dereferences a null CurrentMode.
                case var _ when _applicationState.CurrentMode is null:
                    CloseRendererPanel(RendererWindowHostPanelOrientation.Left);
                    CloseRendererPanel(RendererWindowHostPanelOrientation.Bottom);
                    break;

                default:
                    var windows = _applicationState.CurrentMode!.CreateOverlays(modeLifetimeScope, this);

                    // Materialized once, so both orientation checks and the loop see the same
                    // panel instances. Without this, the mode would create a new panel set on each
                    // enumeration.
                    var modePanels = _applicationState.CurrentMode!.CreatePanels(modeLifetimeScope).ToArray();
                    if (!modePanels.Any(mp => mp.orientation == RendererWindowHostPanelOrientation.Left))
                        CloseRendererPanel(RendererWindowHostPanelOrientation.Left);
                    if (!modePanels.Any(mp => mp.orientation == RendererWindowHostPanelOrientation.Bottom))
                        CloseRendererPanel(RendererWindowHostPanelOrientation.Bottom);

                    foreach (var (panel, orientation) in modePanels)
                    {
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
            var title = GuiModeTextConverter.GetModeLabel(e.NewMode);
            var body = ex.GetUserFriendlyMessage() ?? string.Format(Miscellaneous.Generic_OperationError_Body, title);
            _ = _applicationState.ShowDialogAsync(title, body, footerBuilderAction: b => b.WithOkButton(), icon: MessageBox.ErrorIcon);
        }
    }

    /// <summary>
    /// Does nothing for an orientation without a decorator. configure runs before the panel is made
    /// visible.
    /// </summary>
    internal void ShowRendererPanel(Action<Decorator> configure, RendererWindowHostPanelOrientation orientation)
    {
        Dispatcher.UIThread.VerifyAccess();

        if (GetRendererPanel(orientation) is { } panel)
        {
            configure(panel);
            panel.IsVisible = true;
        }
    }

    internal void CloseRendererPanel(RendererWindowHostPanelOrientation orientation)
    {
        // Setting Child to null removes the mode's control from the visual tree. Unlike
        // ShowRendererPanel, this method does not check the thread.
        if (GetRendererPanel(orientation) is { } panel)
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

    private void ExitApplicationMode_CanExecute(object? sender, CanExecuteRoutedEventArgs e)
    {
        // Leaving the current mode is possible in any mode except Init. The reset task in the
        // Executed handler below is not awaited.
        e.CanExecute = _applicationState.GuiMode != GuiMode.Init;
    }

    private void ExitApplicationMode_OnExecuted(object? sender, ExecutedRoutedEventArgs e)
    {
        _applicationState.ResetGuiModeAsync();
    }

    private void TakeScreenshot_CanExecute(object? sender, CanExecuteRoutedEventArgs e)
    {
        // Both handlers delegate to this window's TakeScreenshotCommand instance and pass the
        // routed parameter through.
        e.CanExecute = _takeScreenshotCommand.CanExecute(e.Parameter);
    }

    private void TakeScreenshot_OnExecuted(object? sender, ExecutedRoutedEventArgs e)
    {
        _takeScreenshotCommand.Execute(e.Parameter);
    }

    private void HideSiteContextElements_CanExecute(object? sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = _applicationState.GuiMode == GuiMode.SiteContext;
    }

    private void HideSiteContextElements_Executed(object? sender, ExecutedRoutedEventArgs e)
    {
        // Forwards to the site-context panel's own command. It does nothing when the left panel
        // holds a different control.
        if (SiteContextPanel != null)
        {
            SiteContextPanel.HideSiteContextElements.Execute(null, SiteContextPanel);
        }
    }

    private void New_CanExecute(object? sender, CanExecuteRoutedEventArgs e)
    {
        // Creating an issue requires capture to be available and is not offered in Help,
        // SiteContext or Library mode.
        e.CanExecute =
            _apiCaptureState.IsAvailable &&
            _applicationState.GuiMode is not (
                GuiMode.Help or
                GuiMode.SiteContext or
                GuiMode.Library);
    }

    private void ShowBimData_CanExecute(object? sender, CanExecuteRoutedEventArgs e)
    {
        // BIM data can be shown from any mode except SiteContext and Library.
        e.CanExecute = _applicationState.GuiMode is not (GuiMode.SiteContext or GuiMode.Library);
    }

    private async void New_Executed(object? sender, ExecutedRoutedEventArgs e)
    {
        // The previous mode is captured before switching so the issue creation can be reported
        // with it. After a successful switch, the New command is sent to the left panel's new
        // content. When the last selection was an entity selection, the parameter is an issue
        // preset with that selection's world position; otherwise it is null.
        var previousGuiMode = _applicationState.GuiMode;

        if (await _applicationState.TryEnterGuiModeAsync(GuiMode.Issue))
        {
            CollaborationObserver.OnIssueCreatedViaContextMenu(previousGuiMode);

            ApplicationCommands.New.Execute(
                _selectionState.LastSelectionEvent is EntitySelectionEventArgs entitySelectionEventArgs
                    ? new CollaborationIssue(0, default, null, default, null)
                    {
                        Position = entitySelectionEventArgs.WorldspacePosition
                    }
                    : null,
                LeftPanel.Child);
        }
    }

    /// <summary>
    /// Startup sequence in which the order matters. The license check runs first and throws on
    /// failure, so the renderer is never started without an active session. The window stays
    /// unpinned during loading. The export-progress and update-error handlers are detached in
    /// finally whether or not startup succeeds. After the renderer is idle, the loading panel gives
    /// way to the RendererControl, the native callbacks are registered, and on Windows the pinned
    /// state and the child-window hook are set up last.
    /// </summary>
    public async Task ConnectToCadAndRendererAsync(CancellationToken cancellationToken)
    {
        // Stored for RetryEngageLicenseAsync and for the update-error continuations, which are
        // canceled once the window closes.
        _windowClosedCancellationToken = cancellationToken;

        LoadingState.Text = Miscellaneous.Generic_AcquiringLicense_Name;
        LoadingProgress.Value = 0;
        LoadingPanel.IsVisible = true;
        await PerformLicenseCheckAsync(cancellationToken);

        LoadingState.Text = Miscellaneous.Generic_Loading_Name;
        _rendererStartupTask = StartRendererAsync(cancellationToken);

        if (OperatingSystem.IsWindows())
        {
            // Forces the window unpinned while loading. RestorePinnedStateOnActivation applies the
            // setting again at the end of startup.
            UpdatePinnedState(false);
        }

        ((ObservableObject)ViewModel).PropertyChanged += OnViewModelExportProgressChanged;
        try
        {
            // Started before the renderer is awaited, so CAD session setup overlaps renderer
            // startup. It receives the startup task so it can await the renderer itself.
            var renderingSessionTask = ViewModel.StartCadRenderingSessionAsync(_rendererStartupTask, cancellationToken);

            EltadorRendererManager = await _rendererStartupTask.WaitAsync(cancellationToken);
            // If the renderer's native window took the foreground during startup, this window is
            // activated instead. This check runs again after the renderer control is added.
            ActivateIfRendererIsForeground();

            var renderingSession = await renderingSessionTask.WaitAsync(cancellationToken);
            RenderingSession = OperatingSystem.IsWindows()
                ? new RenderingSessionWithWindowUnpin(renderingSession, this)
                : renderingSession;

            // Canceling the window-closed token clears the session reference.
            cancellationToken.Register(() => RenderingSession = null);
        }
        finally
        {
            EltadorScene.MainSceneRendererUpdateStarting -= OnRendererUpdateStarting;
            ((ObservableObject)ViewModel).PropertyChanged -= OnViewModelExportProgressChanged;
        }

        LoadingProgress.Classes.Add(ProgressConvergingName);
        try
        {
            await EltadorRendererManager.WaitForRendererIdleAsync(cancellationToken);
        }
        finally
        {
            LoadingProgress.Classes.Remove(ProgressConvergingName);
        }

        // A bar that did not reach full is set to 1, and startup waits 100 ms so the full bar is
        // shown before the panel hides.
        if (LoadingProgress.Value < 1)
        {
            LoadingProgress.Value = 1;
            await Task.Delay(100, cancellationToken);
        }

        // The session allows capturing only if the screenshot command can run at this point.
        if (RenderingSession is not null && TakeScreenshotCommand.CanExecute(null, this))
        {
            await RenderingSession.SetCaptureStateAsync(new CaptureState { IsCapturing = false, CapturingAllowed = true });
        }

        LoadingPanel.IsVisible = false;
        LoadingProgress.Value = 0;
        LoadingState.Text = null;
        
        // The context-menu and bounding-box callbacks are registered only after startup, so
        // neither can arrive while the window is still loading.
        AddContextMenuCallBack();
        AddBoundingBoxWarningCallback();

        if (_helpPanelState.IsExpanded)
        {
            ShowHelpPanel();
        }

        if (OperatingSystem.IsWindows())
        {
            // The renderer's native window has the child-window style only while the
            // RendererControl is being added. The style is removed again afterwards.
            ToggleChildWindowStyle(EltadorRendererManager.WindowHandle, true);
        }
        RendererPlaceholder.Children.Add(new RendererControl(EltadorRendererManager));
        _documentExportMonitor.DocumentExportError += OnDocumentExportError;
        ActivateIfRendererIsForeground();
        if (OperatingSystem.IsWindows())
        {
            RestorePinnedStateOnActivation();
            ToggleChildWindowStyle(EltadorRendererManager.WindowHandle, false);
            PrepareForChildWindow();
        }
        _customerSatisfactionSurveyProvider.ShowSurveyIfApplicable(this);
    }

    private void ActivateIfRendererIsForeground()
    {
        // Compares the Win32 foreground window with the renderer's handle. On other platforms
        // nothing happens.
        if (OperatingSystem.IsWindows() && User32.GetForegroundWindow() == EltadorRendererManager.WindowHandle)
        {
            Activate();
        }
    }

    /// <summary>
    /// A newer call supersedes an older one. Example: check A is running when check B starts. Under
    /// the lock, B records A's source and task, installs its own source and a completed placeholder
    /// task, and then cancels A and waits for it, ignoring A's errors. B starts its session with a
    /// linked token and publishes that task. In finally, A finds B's source in the slot and leaves
    /// it, while B clears the slot because it still owns it.
    /// </summary>
    private async Task PerformLicenseCheckAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Performing License Check...");

        CancellationTokenSource? previousLicenseCheckCts = null;
        var previousLicenseCheckOperation = Task.CompletedTask;

        using var thisCallCts = new CancellationTokenSource();

        using (_activeLicenseCheckLock.EnterScope())
        {
            if (_activeLicenseCheckCts is not null)
            {
                _logger.LogInformation("Found ongoing license session operation.");

                previousLicenseCheckCts = _activeLicenseCheckCts;
                previousLicenseCheckOperation = _beginLicenseSessionTask!;
            }

            _activeLicenseCheckCts = thisCallCts;
            // The completed placeholder is published at once, so a third caller arriving before
            // BeginSessionAsync starts waits on nothing instead of a stale task.
            _beginLicenseSessionTask = Task.CompletedTask;
        }

        if (previousLicenseCheckCts  is not null)
        {
            _logger.LogInformation("Cancelling ongoing license session operation...");
            previousLicenseCheckCts.Cancel();

            try
            {
                _logger.LogInformation("Waiting for ongoing license session operation to complete...");
                // Errors from the superseded check, including its cancellation, are ignored; only
                // the wait matters.
                await previousLicenseCheckOperation;
            }
            catch
            {
                // ignored
            }
        }

        // Linked, so either the caller's token or a later check canceling thisCallCts stops this
        // session request.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, thisCallCts.Token);

        var beginLicenseSessionTask = BeginSessionAsync(cts.Token);

        using (_activeLicenseCheckLock.EnterScope())
        {
            _beginLicenseSessionTask = beginLicenseSessionTask;
        }

        try
        {
            await beginLicenseSessionTask;
        }
        finally
        {
            using (_activeLicenseCheckLock.EnterScope())
            {
                // Only the owner clears the slot. A superseded check finds a newer source there
                // and leaves it alone.
                if (_activeLicenseCheckCts == thisCallCts)
                {
                    _activeLicenseCheckCts = null;
                }
            }
        }
    }

    /// <summary>
    /// The session request is bounded by LicenseTimeout.Default on top of the caller's token. Any
    /// cancellation, including the timeout, becomes InactiveLicenseException. Other failures are
    /// logged and rethrown. A returned session that is not Active is logged with its error and also
    /// raises InactiveLicenseException. An active session triggers the license expiration check.
    /// </summary>
    private async Task BeginSessionAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Beginning License Session...");

        var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        IProductSession session;
        try
        {
            cts.CancelAfter(LicenseTimeout.Default);
            session = null!;
            try
            {
                _logger.LogInformation($"Calling {nameof(IChaosSessionManager)}.{nameof(_sessionManager.BeginSessionAsync)}('{ProductId.Eltador}')...");
                session = await _sessionManager.BeginSessionAsync(ProductId.Eltador, cts.Token);
                _logger.LogInformation($"{nameof(IChaosSessionManager)}.{nameof(_sessionManager.BeginSessionAsync)}('{ProductId.Eltador}') successfully returned {nameof(IProductSession)} with ProductId: {session.ProductId}; State: {session.State}; Error: {session.Error};");
            }
            catch (OperationCanceledException)
            {
                _logger.LogWarning($"License session engagement was canceled.");
                throw new InactiveLicenseException();
            }
            catch (Exception exception)
            {
                _logger.LogException(exception);
                throw;
            }
            finally
            {
                // Runs on success and on failure, so the window is registered even when no session
                // was obtained. In that case session is still null here.
                _windowLicense.RegisterOrUpdateWindow(this, session);
            }

            if (session.State == ProductSessionState.Active)
            {
                _licenseExpirationChecker.CheckLicenseExpiration(this, session);
                return;
            }

            _logger.LogWarning($"Could not obtain an active license session. Error: {session.Error};");
            throw new InactiveLicenseException();
        }
        finally
        {
            cts.Dispose();
        }
    }

    /// <summary>
    /// Attempts to engage a license session again via a <see cref="PerformLicenseCheckAsync"/> operation.
    /// Any errors are logged, but not thrown. If our window is shutting down, methods that interact with the UI are not called.
    /// </summary>
    private async Task RetryEngageLicenseAsync()
    {
        // Calls itself again on the UI thread when invoked elsewhere, because both paths update
        // controls.
        if (!Dispatcher.UIThread.CheckAccess())
        {
            await Dispatcher.UIThread.InvokeAsync(RetryEngageLicenseAsync);
            return;
        }

        try
        {
            // With a session already present, only the license is checked again. Otherwise the
            // whole startup runs again.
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
            // An inactive license is only logged, and the window stays open.
            _logger.LogWarning("Retried to engage a license, but could not.");
        }
        catch (Exception ex)
        {
            // Any other failure except cancellation is logged as critical and shown in a startup
            // error box. Every failure reaching this catch, cancellation included, closes the
            // window.
            if (ex is not OperationCanceledException)
            {
                _logger.LogException(ex, "Failed while retrying to engage a license.", LogLevel.Critical);

                var messageWindow = this;
                var header = Localization.Feedback.StartupError_Feedback_Title;
                var message = Localization.Feedback.StartupError_Feedback_Body;

                await MessageBox.ShowAsync(messageWindow, header, message, footerBuilder => footerBuilder.WithOkButton());
            }

            Close();
        }
    }

    [SupportedOSPlatform("windows")]
    private void RestorePinnedStateOnActivation()
    {
        // While the window is inactive, the pin is deferred to the next activation through a
        // one-time handler that removes itself after running.
        if (IsActive)
            UpdatePinnedState();
        else
            Activated += _restorePinned;

        return;

        void _restorePinned(object? _, EventArgs __)
        {
            UpdatePinnedState();
            Activated -= _restorePinned;
        }
    }

    /// <summary>
    /// Pins by making the host CAD window this window's owner through GWLP_HWNDPARENT, and unpins
    /// by setting the owner to zero. Because ?? binds tighter than ?:, an override decides alone:
    /// false always unpins and true always pins. With null, the window is pinned only when the
    /// topmost setting is on and no export is running. For example, with the setting on but
    /// ExportProgress non-null, the owner becomes IntPtr.Zero.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private void UpdatePinnedState(bool? isPinnedOverride = null)
    {
        var handle = TryGetPlatformHandle();
        // Returns without changes while the window has no native handle yet.
        if (handle is null)
            return;

        IntPtr hostWindowHandle = isPinnedOverride ??
            (_settingsDataProvider.CurrentSettingsData.GetSetting<KeepEltadorWindowTopmost>().Value.Value
            && ViewModel.ExportProgress is null)
                ? _cadEnvironment.GetHostWindowHandle()
                : IntPtr.Zero;

        User32.SetWindowLongPtr(handle.Handle, GWL.GWLP_HWNDPARENT, hostWindowHandle);

        if (hostWindowHandle == default)
        {
            UnhookPinnedWindowEvent();
            return;
        }

        // While pinned, a WinEvent hook for object-destroy events is limited to the host window's
        // process and thread. Any earlier hook is removed first, so at most one is installed.
        var hostThreadId = User32.GetWindowThreadProcessId(hostWindowHandle, out var hostProcessId);

        UnhookPinnedWindowEvent();

        _win32OwnerHook = User32.SetWinEventHook(
            WindowEvents.EVENT_OBJECT_DESTROY, WindowEvents.EVENT_OBJECT_DESTROY,
            Marshal.GetHINSTANCE(GetType().Module),
            _win32OwnerHookDelegate ??= _hookDelegate,
            hostProcessId, hostThreadId,
            0);
        return;

        // Outside a requested shutdown every destroy event is ignored. During a shutdown, the
        // first event detaches the owner, shows this window without activating it, and removes the
        // hook.
        [SupportedOSPlatform("windows")]
        void _hookDelegate(
            IntPtr hWinEventHook, WindowEvents windowEvent,
            IntPtr hWnd, int idObject, int idChild,
            int dwEventThread, int dwmsEventTime)
        {
            if (!_shutdownManager.IsShutdownRequested)
                return;

            User32.SetWindowLongPtr(handle.Handle, GWL.GWLP_HWNDPARENT, 0);
            User32.ShowWindow(handle.Handle, CmdShow.SW_SHOWNA);

            UnhookPinnedWindowEvent();
        }
    }

    [SupportedOSPlatform("windows")]
    private void UnhookPinnedWindowEvent()
    {
        // Zero marks the absence of a hook, so calling this again does nothing.
        if (_win32OwnerHook != 0)
        {
            User32.UnhookWinEvent(_win32OwnerHook);
            _win32OwnerHook = 0;
        }
    }

    private void AddContextMenuCallBack()
    {
        // Registration is skipped when the renderer exposes no selection API. The API scope only
        // needs to live for the registration call.
        using var api = _eltador.BeginApiScope();

        if (!api.TryGetSelectionApi(out var selectionApi))
        {
            return;
        }

        selectionApi.RegisterContextMenuOpenCallback(SelectionApi_OnContextMenuOpen, ref _contextMenuCallbackSubscriptionContext);
    }

    /// <summary>
    /// The target item is resolved at once; a model id of uint.MaxValue means no item. The menu
    /// itself opens in a posted UI action. In Help mode the item is still recorded but no menu
    /// opens. The menu is anchored to a 1×1 rectangle at the mouse position, converted to
    /// placeholder coordinates, and opens toward the bottom right.
    /// </summary>
    private void SelectionApi_OnContextMenuOpen(uint modelId, uint instanceId)
    {
        _contextMenuItem = modelId == uint.MaxValue ? null
            : ViewModel.Scene?.GetItemFromModelInstanceId(new ModelEntityId(modelId, instanceId));

        Dispatcher.UIThread.Post(() =>
        {
            if (_applicationState.GuiMode != GuiMode.Help)
            {
                // Make sure to bring the child window focus before spawning a child window
                Activate();

                var screenPoint = this.GetMouseScreenPosition();
                var point = RendererPlaceholder.PointToClient(screenPoint);
                var anchor = new Rect(point, new Size(1, 1));

                RendererContextMenu.Placement = PlacementMode.AnchorAndGravity;
                RendererContextMenu.PlacementGravity = PopupGravity.BottomRight;
                RendererContextMenu.PlacementRect = anchor;
                RendererContextMenu.Open(RendererPlaceholder);
            }
        });
    }

    private void AddBoundingBoxWarningCallback()
    {
        // Registers for the two listed bounding-box flags. Whenever either fires, a flickering
        // warning toast is shown on the UI thread. All callback arguments are ignored.
        using var api = _eltador.BeginApiScope();

        if (!api.TryGetBoundingBoxApi(out var boundingBoxApi))
        {
            return;
        }

        _apiOnBoundingBoxCallback = (_, _, _, _, _, _, _, _) =>
            Dispatcher.UIThread.InvokeAsync(() => _toastNotificationService.ShowToast(
                this,
                Miscellaneous.Warning_Flickering_Body,
                Miscellaneous.Warning_Flickering_Title,
                cornerIndex: -1,
                ToastControl.WarningIcon.Theme));
        boundingBoxApi.RegisterBoundingBoxCallback(BoundingBoxFlags.BB_FLAG_ON_MAX_NUM_POVS_REACHED | BoundingBoxFlags.BB_FLAG_ON_TOO_BIG, _apiOnBoundingBoxCallback, default);
    }

    [SupportedOSPlatform("windows")]
    private void PrepareForChildWindow()
    {
        // The hook procedure captures both handles. This window's handle must exist at this point,
        // because startup reaches here only after the window is shown.
        var windowHandle = this.TryGetPlatformHandle()!.Handle;
        var embeddedRendererWindowHandle = EltadorRendererManager.WindowHandle;
        var rendererThreadId = User32.GetWindowThreadProcessId(embeddedRendererWindowHandle, out var _);

        // Installs a CBT hook on the renderer window's thread. When the renderer window is about
        // to be activated, or a click on it is skipped, this window is raised to the top of the
        // z-order without being moved, resized or activated. Every event is passed on through
        // CallNextHookEx.
        _win32Hook = User32.SetWindowsHookEx(
            WindowsHookType.WH_CBT,
            _win32HookDelegate ??= hookProc,
            default,
            rendererThreadId);
        return;

        [SupportedOSPlatform("windows")]
        int hookProc(int code, IntPtr wParam, IntPtr lParam)
        {
            switch ((CbtHookAction)code)
            {
                case CbtHookAction.HCBT_ACTIVATE when wParam == embeddedRendererWindowHandle:
                // For the skipped-click case, the target window is read from the MOUSEHOOKSTRUCT
                // that lParam points to.
                case CbtHookAction.HCBT_CLICKSKIPPED when Marshal.PtrToStructure<User32.MOUSEHOOKSTRUCT>(lParam).hwnd == embeddedRendererWindowHandle:
                    // SWP_NOACTIVATE | SWP_NOMOVE | SWP_NOSIZE
                    User32.SetWindowPos(windowHandle, User32.SetWindowPos_HWND_TOP, 0, 0, 0, 0, 0x0013);
                    break;
            }

            return User32.CallNextHookEx(code, wParam, lParam);
        }
    }

    private void OnRendererUpdateStarting(object? sender, RendererUpdateEventArgs e)
    {
        // Attaches error handling to each main-scene update. The continuation is canceled if the
        // window closes before the update ends.
        e.UpdateTask.ContinueWith(HandleRendererUpdateErrors, _windowClosedCancellationToken);
    }

    private void HandleRendererUpdateErrors(Task<UpdateResult> updateTask)
    {
        // A successful update reports errors through NewErrors; a faulted one through its inner
        // exceptions. A canceled update leaves the empty list, so the method returns at once.
        IReadOnlyCollection<Exception> exceptions = [];

        if (updateTask.IsCompletedSuccessfully)
        {
            exceptions = updateTask.Result.NewErrors;
        }
        else if (updateTask.IsFaulted)
        {
            exceptions = updateTask.Exception!.InnerExceptions;
        }

        if (exceptions.Count is 0)
        {
            return;
        }

        // All errors are passed to LogSceneUpdateErrors before any filtering, so suppressed and
        // repeated errors are still handed over.
        ViewModel.LogSceneUpdateErrors(exceptions);

        var trimmedExceptions = new List<Exception>();
        var failedRemoteAssets = new HashSet<Guid>();
        var failedLocalAssets = new HashSet<Guid>();
        var cosmosServiceUnavailable = false;

        // Inside the lock, suppressed errors are dropped, and model-generation errors are kept
        // once per model key. Asset-package causes are sorted by source, and the
        // service-unavailable flag is accumulated. With the SceneModel flag off, only model errors
        // that affect an asset item survive. With it on, every unsuppressed error survives unless
        // it repeats a known model key.
        lock (_knownFailedModelKeys)
        {
            foreach (var exception in exceptions)
            {
                if (ViewModel.ShouldSupressSceneUpdateError(exception))
                    continue;

                if (exception is Scene.ModelGenerationException modelEx)
                {
                    // Add returns false for a key already recorded, so a model that keeps failing
                    // is reported once per scene.
                    if (!_knownFailedModelKeys.Add(modelEx.ModelKey))
                        continue;

                    if (modelEx.InnerException is AssetPackageException assetPackageEx)
                    {
                        if (assetPackageEx.AssetSource == AssetSourceType.Globally)
                            failedRemoteAssets.Add(assetPackageEx.AssetId);
                        else if (assetPackageEx.AssetSource == AssetSourceType.Locally)
                            failedLocalAssets.Add(assetPackageEx.AssetId);

                        // Once any failure reports the service as unavailable, the flag stays set.
                        cosmosServiceUnavailable |= assetPackageEx.IsCosmosServiceUnavailableError;
                    }

                    if (!_featureFlagProvider.SceneModel.IsEnabled && !modelEx.AffectedItems.OfType<AssetSceneItem>().Any())
                        continue;
                }
                else if (!_featureFlagProvider.SceneModel.IsEnabled)
                {
                    continue;
                }

                trimmedExceptions.Add(exception);
            }
        }

        // With the SceneModel flag on, a single dialog lists every kept error. With it off, the
        // kept list only decides whether dialogs appear, and their content comes from the asset
        // counts. A service-unavailable failure replaces the remote-asset message, and a
        // local-asset message follows if any local asset failed. For example, 2 remote and 1 local
        // failures without a service error show a remote dialog reporting 2, then a local dialog
        // reporting 1.
        if (trimmedExceptions.Count > 0)
        {
            Dispatcher.UIThread.Post(() =>
            {
                // The window may have closed between posting this action and running it.
                if (_closed)
                    return;

                if (_featureFlagProvider.SceneModel.IsEnabled)
                {
                    _ = _applicationState.ShowDialogAsync(
                        Localization.Feedback.ExportError_Title,
                        SceneModelErrorBuilder.GetErrorDialogContent(trimmedExceptions),
                        w => w.WithOkButton(),
                        MessageBox.ErrorIcon);
                    return;
                }

                // Show asset errors in one message box build after another until the user has seen all of them
                async Task showAssetErrors()
                {
                    if (cosmosServiceUnavailable)
                    {
                        await showCosmosFailureMessage();
                    }
                    else if (failedRemoteAssets.Count > 0)
                    {
                        await showGlobalAssetFailureMessage(failedRemoteAssets.Count);
                    }

                    if (failedLocalAssets.Count > 0)
                    {
                        await showLocalAssetFailureMessage(failedLocalAssets.Count);
                    }
                }

                Task showCosmosFailureMessage()
                {
                    // Message with links to the troubleshooting article and the help center.
                    // Clicking a link opens it through the shell executor.
                    var cosmosFailureText = new FlowingText
                    {
                        BaseText = Cosmos.AssetLoadError_Body,
                        TextWrapping = TextWrapping.Wrap,
                        MaxWidth = 400,
                    };

                    var articleLink = new InlineUIContainer(new HyperlinkButton
                    {
                        Content = Cosmos.AssetLoadError_ArticleLink,
                        NavigateUri = new Uri(ExternalLinks.DocsCosmosTroubleshooting),
                    });

                    var supportLink = new InlineUIContainer(new HyperlinkButton
                    {
                        Content = Cosmos.AssetLoadError_SupportLink,
                        NavigateUri = new Uri(ExternalLinks.FeedbackHelpCenter),
                    });

                    cosmosFailureText.Items.Add(articleLink);
                    cosmosFailureText.Items.Add(supportLink);
                    cosmosFailureText.InstallHyperlinkButtonUriNavigation(null, _shellExecutor);

                    return _applicationState.ShowDialogAsync(
                        header: Cosmos.AssetLoadError_Title,
                        body: cosmosFailureText,
                        footerBuilderAction: builder => builder.WithOkButton(),
                        icon: MessageBox.WarningIcon);
                }

                Task showGlobalAssetFailureMessage(int failedAssetCount)
                {
                    var failedRemoteMessage = new FlowingText
                    {
                        BaseText = Assets.AssetQuery_RemoteAssetsFailed_Body,
                        TextWrapping = TextWrapping.Wrap,
                        MaxWidth = 400,
                    };
                    // The link toggles Library mode.
                    var linkToLibrary = new HyperlinkButton
                    {
                        Content = Assets.AssetQuery_LoginPageLink_Text,
                        Command = new RelayCommand(p => _ = ToggleGuiModeAsync(GuiMode.Library), null),
                    };
                    // The failure count is appended as a run after the base text, followed by the
                    // link.
                    failedRemoteMessage.Items.Add(new Run(failedAssetCount.ToString()));
                    failedRemoteMessage.Items.Add(new InlineUIContainer(linkToLibrary));

                    return _applicationState.ShowDialogAsync(
                        header: Assets.AssetQuery_ExportError_Title,
                        body: failedRemoteMessage,
                        footerBuilderAction: builder => builder.WithOkButton(),
                        icon: MessageBox.WarningIcon);
                }

                Task showLocalAssetFailureMessage(int failedAssetCount)
                {
                    var failedLocalMessage = new FlowingText
                    {
                        BaseText = Assets.AssetQuery_LocalAssetsFailed_Body,
                        TextWrapping = TextWrapping.Wrap,
                        MaxWidth = 400,
                    };
                    // The link lets the user pick a new local asset directory.
                    var linkToLocalPath = new HyperlinkButton
                    {
                        Content = Assets.AssetQuery_LocalAssetPathLink_Text,
                        Command = new RelayCommand(p => _ = SetLocalAssetDirectory(), null),
                    };
                    failedLocalMessage.Items.Add(new Run(failedAssetCount.ToString()));
                    failedLocalMessage.Items.Add(new InlineUIContainer(linkToLocalPath));

                    return _applicationState.ShowDialogAsync(
                        header: Assets.AssetQuery_ExportError_Title,
                        body: failedLocalMessage,
                        footerBuilderAction: builder => builder.WithOkButton(),
                        icon: MessageBox.WarningIcon);
                }

                _ = showAssetErrors();
                return;

                // The chosen directory is saved only when the dialog returns a non-empty path.
                // Canceling leaves the setting unchanged.
                async Task SetLocalAssetDirectory()
                {
                    var setting = _settingsDataProvider.CurrentSettingsData.GetSetting<LocalAssetsDirectory>();
                    var result = await AssetLibraryDialogs.ChooseLocalAssetDirectoryAsync(StorageProvider, setting.Value.Value);
                    if (!string.IsNullOrEmpty(result))
                    {
                        setting.Value.Value = result;
                        _settingsDataProvider.SaveGeneralSettings();
                    }
                }
            });
        }
    }

    private void OnShutdownRequested(object? sender, EventArgs e)
    {
        if (_closed)
            return;

        // When the progress overlay is visible, closing waits for it. A keep-alive scope holds the
        // shutdown open until the overlay's Closed event, whose one-time handler closes this
        // window and releases the scope.
        if (_rendererProgressOverlay.IsVisible)
        {
            var keepAliveScope = _shutdownManager.BeginKeepAliveScope(nameof(RendererWindow) + "." + nameof(OnShutdownRequested));

            void _showProgressOverlay(object? _, EventArgs __)
            {
                _rendererProgressOverlay.Closed -= _showProgressOverlay;

                Close();
                keepAliveScope.Dispose();
            }

            _rendererProgressOverlay.Closed += _showProgressOverlay;
        }
        else Close();
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        // Closes that are already canceled, and those arriving after OnClosed, are ignored. A
        // keep-alive scope holds the shutdown until the closing work finishes. If the mode needs a
        // save prompt, this close is canceled and Close is called again unless the prompt returns
        // Cancel; a prompt that fails also closes. A pending trial survey likewise cancels the
        // close and closes after the survey. Otherwise the base handler runs and the renderer
        // manager is disposed if startup completed.
        if (e.Cancel || _closed)
            return;

        var keepAliveScope = _shutdownManager.BeginKeepAliveScope(nameof(RendererWindow) + "." + nameof(OnClosing));

        Task closeTask;
        if (_applicationState.CurrentMode is { SavePromptRequired: true } currentMode)
        {
            e.Cancel = true;
            // notifyUser is off when the close was requested by code instead of by the user.
            closeTask = currentMode.PromptForUnsavedChangesAsync(notifyUser: !e.IsProgrammatic).ContinueWith(t =>
            {
                if (t.Status != TaskStatus.RanToCompletion || t.Result != DialogResult.Cancel)
                {
                    Close();
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        else if (_trialSurveyHandler.IsTrialSurveyPending)
        {
            e.Cancel = true;
            closeTask = _trialSurveyHandler.ShowTrialSurveyWindowAsync().ContinueWith(Close, TaskScheduler.FromCurrentSynchronizationContext());
        }
        else
        {
            base.OnClosing(e);

            closeTask = _rendererStartupTask?.ContinueWith(t => t.Result.DisposeAsync().AsTask(),
                TaskContinuationOptions.OnlyOnRanToCompletion).Unwrap() ?? Task.CompletedTask;
        }

        // Released on all three paths once the closing work ends, whether it succeeded or failed.
        var shutdownWaitTask = closeTask.ContinueWith(_ => keepAliveScope.Dispose());

        // Only a close that was not canceled schedules this step. After the application's renderer
        // start task, two full garbage collections run 300 ms apart on the UI context.
        if (e.Cancel == false)
        {
            shutdownWaitTask.ContinueWith(async _ =>
            {
                await (EltadorRendererApp.Current?.StartRendererTask ?? Task.CompletedTask);
                GC.Collect(GC.MaxGeneration);
                await Task.Delay(300);
                GC.Collect(GC.MaxGeneration);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }

    protected override void OnClosed(EventArgs e)
    {
        // The native hooks are removed first. _closed is set before the base call and before
        // Terminated fires, so posted work sees the window as closed. Subscriptions and native
        // callbacks are then undone, and the GUI mode is reset. The mode's lifetime scope is
        // disposed after that reset, whatever its outcome.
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
        _contextMenuCallbackSubscriptionContext?.Dispose();
        _apiOnBoundingBoxCallback = null;
        Terminated?.Invoke(this, EventArgs.Empty);

        _applicationState.ResetGuiModeAsync().ContinueWith(t =>
        {
            _applicationModeLifetimeScope?.Dispose();
        });
    }

    private void OnDocumentExportError(object? sender, DocumentExportErrorEventArgs e)
    {
        // The dialog is posted to the UI thread and skipped once the window has closed. The window
        // is shown first, and the dialog title names the failed document.
        Dispatcher.UIThread.Post(() =>
        {
            if (_closed)
                return;

            Show();
            _ = _applicationState.ShowDialogAsync(
                Localization.Feedback.ExportError_Title + " - " + e.Document.Name,
                Localization.Feedback.ExportError_Body,
                w => w.WithOkButton(),
                null);
        });
    }

    /// <summary>
    /// Native exit callback carrying the renderer's return code. The CBT hook on the renderer
    /// thread is removed and the window closes through a UI-thread post.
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

    private bool TryGetCustomIcon(out string customIconPath)
    {
        // Returns false for an empty setting or for a path the file system provider reports as
        // missing. The out value is meaningful only when the result is true.
        var path = _customIconSetting.Value.Value;
        if (string.IsNullOrEmpty(path))
        {
            customIconPath = null!;
            return false;
        }

        customIconPath = path;
        return _fileSystemProvider.Exists(customIconPath);
    }

    private async void ContextMenu_Opened(object? sender, RoutedEventArgs e)
    {
        // Rebuilds the "select same kind" item each time the menu opens. With interaction enabled,
        // the mouse-over item replaces the item recorded by the renderer callback. For an
        // interactive asset the header shows a loading text, then the variant's name from static
        // data with remote resolution off, or a failure text. A canceled lookup leaves the header
        // unchanged. Commands are requeried on both paths.
        var topLevel = TopLevel.GetTopLevel((ContextMenu) sender);

        // Cancelling the previous source; the running load exits through the token check and
        // leaves the header to the newer opening.
        _contextMenuLoadCts?.Cancel();

        if (ViewModel.Scene is { IsInteractionEnabled: true })
        {
            _contextMenuItem = ViewModel.Scene.MouseOverItem;
        }

        SelectAssetsOfSameKindMenuItem.IsVisible = IsContextMenuItemInteractiveAsset;
        if (!SelectAssetsOfSameKindMenuItem.IsVisible)
        {
            // Reevaluate commands.
            RoutedCommand.InvalidateRequerySuggested(topLevel);
            return;
        }

        if (_contextMenuItem is AssetSceneItem assetItem && ViewModel.Scene is { } scene)
        {
            using var cts = _contextMenuLoadCts = new();
            SelectAssetsOfSameKindMenuItem.Header = Miscellaneous.Generic_Loading_Name;
            try
            {
                var staticData = await scene.Assets.GetStaticDataAsync(assetItem.VariantId, assetItem.Source, resolveRemote: false, _contextMenuLoadCts.Token);

                // Checked after the await because the lookup may complete even after a newer
                // opening canceled it. Throwing here prevents a stale name from overwriting the
                // header.
                cts.Token.ThrowIfCancellationRequested();

                SelectAssetsOfSameKindMenuItem.Header = string.Format(Assets.Edit_SelectAllAssetsOfTheSameKind_Button, staticData.GetName(assetItem.VariantId));
            }
            catch
            {
                if (!cts.IsCancellationRequested)
                    SelectAssetsOfSameKindMenuItem.Header = Miscellaneous.Generic_LoadingFailed_Name;
            }
            finally
            {
                // Update enabled state.
                RoutedCommand.InvalidateRequerySuggested(topLevel);
                // Clears the field only if it still holds this call's source, so a newer opening's
                // source is kept.
                Interlocked.CompareExchange(ref _contextMenuLoadCts, null, cts);
            }
        }

        return;
    }

    private void SelectMatchingAssets_CanExecute(object? sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = IsContextMenuItemInteractiveAsset;
    }

    private async void SelectMatchingAssets_Executed(object? sender, ExecutedRoutedEventArgs e)
    {
        // Adds every asset in the scene with the same variant id to the selection, the clicked
        // asset included. Failures are logged and shown in a dialog titled with the menu item's
        // current header.
        try
        {
            var variantId = ((AssetSceneItem) _contextMenuItem!).VariantId;
            ViewModel.Scene?.Assets.SelectedAssets?.AddRange(
                ([..ViewModel.Scene.Assets.Assets.OfType<AssetSceneItem>().Where(a => a.VariantId == variantId)])
                );
        }
        catch (Exception ex)
        {
            _logger.LogException(ex);
            await _applicationState.ShowDialogAsync((string)SelectAssetsOfSameKindMenuItem.Header!, ex.Message, footerBuilderAction: b => b.WithOkButton());
        }
    }

    private void DeleteSelectedAssets_CanExecute(object? sender, CanExecuteRoutedEventArgs e)
    {
        // Deleting requires an editable asset under the menu, a non-empty selection and a mode
        // other than Library. When there is no scene or selection, the lifted comparison with 0 is
        // false.
        e.CanExecute = IsContextMenuItemInteractiveAsset
            && ViewModel.Scene?.Assets.SelectedAssets?.Count > 0
            && _applicationState.GuiMode is not GuiMode.Library;
    }

    private void DeleteSelectedAssets_Executed(object? sender, ExecutedRoutedEventArgs e)
    {
        try
        {
            ViewModel.Scene!.Assets.InteractiveAssetDelete(ViewModel.Scene.Assets.SelectedAssets!);
        }
        catch (Exception ex)
        {
            _logger.LogException(ex);
            _ = _applicationState.ShowDialogAsync(Miscellaneous.Generic_DeleteSelection_Button, ex.Message, footerBuilderAction: b => b.WithOkButton());
        }
    }

    private async void ShowBimData_Executed(object? sender, ExecutedRoutedEventArgs e)
    {
        // Refreshes the interaction state, then enters BIM mode. If the left panel then holds a
        // BIM panel with a view model and the menu item is CAD geometry, that item is selected
        // there. Errors are only logged.
        try
        {
            ViewModel.Scene?.RefreshInteractionModeState();

            if (await _applicationState.TryEnterGuiModeAsync(GuiMode.Bim) && BimPanel is { ViewModel: { } bimPanelViewModel } && _contextMenuItem is CadGeometryItem geometryItem)
            {
                await bimPanelViewModel.SelectAsync(geometryItem);
            }
        }
        catch (Exception ex)
        {
            _logger.LogException(ex);
        }
    }

    /// <summary>
    /// Sets the window's minimum size from the side panels' ideal or desired sizes. Example: left
    /// 300, right 250, bottom width 400 and a placeholder minimum width of 200 give max(400,
    /// 200+300+250) = 750. Toolbar height 40, placeholder minimum height 150 and bottom height 100
    /// give 290. The toolbar gets the same minimum width.
    /// </summary>
    private void DockPanel_LayoutUpdated(object? sender, EventArgs e)
    {
        static Size ChildSize(Avalonia.Controls.Decorator panel) =>
            panel.Child is null ? default : EltadorApp.GetIdealSize(panel.Child) ?? panel.Child.DesiredSize;
        var left = ChildSize(LeftPanel);
        var right = ChildSize(RightPanel);
        var bottom = ChildSize(BottomPanel);

        var minWidth = Math.Max(bottom.Width, RendererPlaceholder.MinWidth + left.Width + right.Width);
        var minHeight = Toolbar.DesiredSize.Height + RendererPlaceholder.MinHeight + bottom.Height;
        Toolbar.MinWidth = this.MinWidth = minWidth;
        this.MinHeight = minHeight;
    }

    private async void OnRendererRayTracedSunShadowsIsAvailableChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Acts only when the state changes to unavailable; becoming available again shows nothing.
        // The artificial-lights handler below does the same.
        if (!_rendererRayTracedSunShadowsState.IsAvailable)
        {
            await ShowOutOfMemoryMessageAsync(GeneralSettings.Rendering_RayTracedSunShadowsError_Body);
        }
    }

    private async void OnRendererRayTracedArtificialLightsIsAvailableChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (!_rendererRayTracedArtificialLightsState.IsAvailable)
        {
            await ShowOutOfMemoryMessageAsync(GeneralSettings.Rendering_RayTracedArtificialLightsError_Body);
        }
    }

    private async Task ShowOutOfMemoryMessageAsync(string errorMessage)
    {
        // Runs on the UI thread. The message width is bound to the enclosing border's width, so
        // the text wraps inside the dialog. The documentation link depends on the host CAD.
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var message = new FlowingText
            {
                BaseText = errorMessage,
                TextWrapping = TextWrapping.Wrap,
                LineSpacing = 4,
            };

            var linkTextBlock = new HyperlinkButton
            {
                Content = GeneralSettings.Rendering_RayTracedSunShadowsError_Body_Link,
                NavigateUri = new Uri(ExternalLinks.DocsPerformanceAndMemoryConsiderations(_cadEnvironment.HostCad))
            };
            linkTextBlock.InstallHyperlinkButtonUriNavigation(null, _shellExecutor);

            message.Items.Add(new InlineUIContainer(linkTextBlock));

            var border = new Border { Child = message };
            message.Bind(WidthProperty, border.GetObservable(BoundsProperty, static r => r.Width));

            await _applicationState.ShowDialogAsync(
                GeneralSettings.Rendering_RayTracedSunShadowsError_Title,
                body: border,
                footerBuilderAction: b => b.WithOkButton(),
                null);
        });
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // Reacts only to IsWindowContentLicensedProperty while the window is open. A licensed
        // window shows the renderer. Losing the license hides it and resets the GUI mode.
        if (change.Property != IsWindowContentLicensedProperty || _closed)
            return;

        if (change.GetNewValue<bool>())
        {
            RendererPlaceholder.IsVisible = true;
        }
        else
        {
            RendererPlaceholder.IsVisible = false;
            _ = _applicationState.ResetGuiModeAsync();
        }
    }

    /// <summary>
    /// Loads the XAML when asked, then fills each named-control field by looking up its name in the
    /// window's name scope. A name missing from the XAML leaves its field null.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
            AvaloniaXamlLoader.Load(this);

        Toolbar = this.FindNameScope()?.Find<ToolbarPanel>("Toolbar");
        BottomPanel = this.FindNameScope()?.Find<Avalonia.Controls.Decorator>("BottomPanel");
        LeftPanel = this.FindNameScope()?.Find<Avalonia.Controls.Decorator>("LeftPanel");
        RightPanel = this.FindNameScope()?.Find<Avalonia.Controls.Decorator>("RightPanel");
        RendererPlaceholder = this.FindNameScope()?.Find<Panel>("RendererPlaceholder");
        RendererContextMenu = this.FindNameScope()?.Find<ContextMenu>("RendererContextMenu");
        HideSiteContextElementsMenuItem = this.FindNameScope()?.Find<MenuItem>("HideSiteContextElementsMenuItem");
        SelectAssetsOfSameKindMenuItem = this.FindNameScope()?.Find<MenuItem>("SelectAssetsOfSameKindMenuItem");
        DeleteAssetsMenuItem = this.FindNameScope()?.Find<MenuItem>("DeleteAssetsMenuItem");
        SelectionMenuItemsSeparator = this.FindNameScope()?.Find<Separator>("SelectionMenuItemsSeparator");
        CreateIssueMenuItem = this.FindNameScope()?.Find<MenuItem>("CreateIssueMenuItem");
        ShowBimDataMenuItem = this.FindNameScope()?.Find<MenuItem>("ShowBimDataMenuItem");
        LoadingPanel = this.FindNameScope()?.Find<Grid>("LoadingPanel");
        LoadingState = this.FindNameScope()?.Find<TextBlock>("LoadingState");
        LoadingProgress = this.FindNameScope()?.Find<ProgressBar>("LoadingProgress");
    }

    private static readonly TimeSpan EltadorStartupTimeout = TimeSpan.FromSeconds(value: 5);
    /// <summary>
    /// Static, so the toolbar expander state carries over to every later window in the process.
    /// </summary>
    private static bool _isToolbarExpanded = true;

    /// <summary>
    /// A <see langword="using"/> block that unpins this window while it is active.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private class WindowUnpinScope : IDisposable
    {
        private readonly RendererWindow _window;

        /// <summary>
        /// Each construction increments the window's depth, and only the first one unpins. Only the
        /// disposal that returns the depth to zero restores the pin on the next activation.
        /// Example: scope A then nested scope B. A unpins, B only counts, disposing B leaves depth
        /// 1, and disposing A restores. Both steps verify the UI thread because the counter has no
        /// synchronization.
        /// </summary>
        public WindowUnpinScope(RendererWindow window)
        {
            Dispatcher.UIThread.VerifyAccess();

            _window = window;

            if (++_window._unpinDepth == 1)
            {
                _window.UpdatePinnedState(false);
            }
        }

        public void Dispose()
        {
            Dispatcher.UIThread.VerifyAccess();

            if (--_window._unpinDepth == 0)
            {
                _window.RestorePinnedStateOnActivation();
            }
        }
    }

    /// <summary>
    /// Wraps the CAD rendering session so that asset operations, exports and the BIM element query
    /// run inside an unpin scope for the whole awaited call. Live sync, material overwrite, capture
    /// state, update restriction and reported view calls pass straight through.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private class RenderingSessionWithWindowUnpin(ICadRenderingSession session, RendererWindow window) : ICadRenderingSession
    {
        private readonly ICadRenderingSession _session = session;
        private readonly RendererWindow _window = window;

        private async Task<T> WithWindowUnpinAsync<T>(Func<Task<T>> method)
        {
            // The scope is disposed only after the awaited task completes, so the window stays
            // unpinned until the CAD operation finishes, not just until it starts.
            using (_window.BeginWindowUnpinScope())
                return await method();
        }

        private async Task WithWindowUnpinAsync(Func<Task> method)
        {
            using (_window.BeginWindowUnpinScope())
                await method();
        }

        public Task<AssetOperationResult[]> ExecuteAssetOperationsAsync(IProgress<int> progress, params ICadAssetOperation[] operations)
            => WithWindowUnpinAsync(() => _session.ExecuteAssetOperationsAsync(progress, operations));

        public Task ExportDocumentAsync(ICadDocument document) => WithWindowUnpinAsync(() => _session.ExportDocumentAsync(document));

        public Task ExportViewAsync(ICadView view) => WithWindowUnpinAsync(() => _session.ExportViewAsync(view));

        public Task ExportViewportAsync() => WithWindowUnpinAsync(_session.ExportViewportAsync);

        public Task<IBimElement[]> GetAllBimElementsAsync() => WithWindowUnpinAsync(_session.GetAllBimElementsAsync);

        public Task StopLiveSyncAsync() => _session.StopLiveSyncAsync();

        public Task OverwriteMaterialAsync(Cad.Materials.ICadMaterial material, Cad.Materials.Material data) => _session.OverwriteMaterialAsync(material, data);

        public Task SetCaptureStateAsync(CaptureState captureState) => _session.SetCaptureStateAsync(captureState);

        public Task SetLiveUpdatesRestrictionAsync(LiveUpdatesRestriction liveUpdatesRestriction) => _session.SetLiveUpdatesRestrictionAsync(liveUpdatesRestriction);

        public Task SetReportedViewAsync(ICadView view) => _session.SetReportedViewAsync(view);
    }
}
