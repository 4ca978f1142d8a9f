/*
 * Backs the renderer toolbar: it resolves its services and command objects from the container,
 * exposes the commands as properties the markup binds to, and keeps the mode tabs in step with
 * application state. Events from application state, property changes on the capture, headset and
 * active-document observers, and CanExecuteChanged from the projection and navigation commands all
 * lead into small Update methods that set enabled, selected, visible and tooltip state on the UI
 * thread. Selecting a tab runs the command that enters its mode, and tab availability is
 * recomputed afterwards. In design mode the constructor stops early with empty collections and no
 * commands.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Versioning;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Autofac;
using Eltador.AvaloniaTheme;
using Eltador.BasicTypes;
using Eltador.Hmd;
using Eltador.License;
using Eltador.Localization;
using Eltador.Renderer;
using Eltador.RendererHost.Commands;
using Eltador.ViewModels;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.ViewManagement;
using Eltador.Views;
using LocalizedCommands = Eltador.Localization.Commands;

namespace Eltador.RendererHost
{
    public partial class ToolbarPanel : UserControl
    {
        /// <summary>
        /// Defaults to true; UpdateCommandToolbarVisibility hides any left-section toolbar control
        /// whose value is false, so markup only needs to set it on controls that are not supported.
        /// </summary>
        public static readonly AttachedProperty<bool> IsSupportedProperty =
            AvaloniaProperty.RegisterAttached<Control, bool>("IsSupported", typeof(ToolbarPanel), defaultValue: true);

        /// <summary>
        /// Read-only direct property (getter only) so bindings can observe the value; it changes
        /// only through the private setter that UpdateCommandAvailability calls.
        /// </summary>
        public static readonly DirectProperty<ToolbarPanel, bool> ChangeProjectionEnabledProperty =
            AvaloniaProperty.RegisterDirect<ToolbarPanel, bool>(
                nameof(ChangeProjectionEnabled),
                getter: o => o.ChangeProjectionEnabled);

        public static readonly DirectProperty<ToolbarPanel, bool> ChangeNavigationEnabledProperty =
            AvaloniaProperty.RegisterDirect<ToolbarPanel, bool>(
                nameof(ChangeNavigationEnabled),
                getter: o => o.ChangeNavigationEnabled);

        /// <summary>
        /// Holds the navigation help text while navigation can change and the orthographic-lock
        /// text otherwise; chosen in UpdateCommandAvailability.
        /// </summary>
        public static readonly DirectProperty<ToolbarPanel, string> ChangeNavigationTooltipProperty =
            AvaloniaProperty.RegisterDirect<ToolbarPanel, string>(
                nameof(ChangeNavigationTooltip),
                getter: o => o.ChangeNavigationTooltip);

        /// <summary>
        /// One of the three inputs of the multibinding that enables the mode tab strips; false
        /// whenever there is no active source or the source does not support embedded data.
        /// </summary>
        public static readonly DirectProperty<ToolbarPanel, bool> ValidDocumentOpenProperty =
            AvaloniaProperty.RegisterDirect<ToolbarPanel, bool>(
                nameof(ValidDocumentOpen),
                getter: o => o.ValidDocumentOpen);

        private readonly IApplicationState _applicationState;
        private readonly IApiCaptureState _apiCaptureState;
        private readonly IHmdState _hmdState;
        private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
        private readonly IViewExportManager _viewExportManager;

        /// <summary>
        /// The two strips that hold mode tabs; empty in design mode, so every loop over it does
        /// nothing there.
        /// </summary>
        private readonly TabStrip[] _modeTabStrips;
        /// <summary>
        /// Filled once after InitializeComponent from both strips; only items whose Tag is a
        /// GuiMode are kept, so untagged fallback tabs are never enabled or disabled by
        /// availability updates.
        /// </summary>
        private readonly TabStripItem[] _guiModeTabStripItems;
        /// <summary>
        /// Maps each mode to the command that switches into it; the overflow menu and the tab
        /// selection handler both read from it.
        /// </summary>
        private readonly ImmutableDictionary<GuiMode, ChangeApplicationModeCommand> _guiModeCommands;

        private bool _changeProjectionEnabled;
        private bool _changeNavigationEnabled;
        /// <summary>
        /// Stays null in design mode, where UpdateCommandAvailability is never called.
        /// </summary>
        private string _changeNavigationTooltip;
        private bool _validDocumentOpen;

        public static bool GetIsSupported(Control obj)
        {
            return obj.GetValue(IsSupportedProperty);
        }

        public static void SetIsSupported(Control obj, bool value)
        {
            obj.SetValue(IsSupportedProperty, value);
        }

        public IEltadorUiCommand MiniMapCommand { get; }

        public IEltadorUiCommand ToggleSafeFrameCommand { get; }

        public IEltadorUiCommand TakeScreenshotCommand { get; }

        public IEltadorUiCommand AIEnhancerCommand { get; }

        public IEltadorUiCommand BatchRenderingCommand { get; }

        public IEltadorUiCommand UploadSceneCommand { get; }

        public IEltadorUiCommand VrayRenderingCommand { get; }

        public IEltadorUiCommand CapturePanoramaMonoCommand { get; }

        public IEltadorUiCommand CapturePanoramaStereoCommand { get; }

        public IEltadorUiCommand OpenVerasCommand { get; }

        public IEltadorUiCommand PerspectiveProjectionCommand { get; }

        public IEltadorUiCommand TwoPointProjectionCommand { get; }

        public IEltadorUiCommand OrthographicProjectionCommand { get; }

        public IEltadorUiCommand OpenVisualSettingsCommand { get; }
        
        public IEltadorUiCommand OpenEltadorWindowSettingsCommand { get; }

        public IEltadorUiCommand EnableFlyModeCommand { get; }

        public IEltadorUiCommand EnableWalkModeCommand { get; }

        public IEltadorUiCommand EnableOrDisableHmdCommand { get; }

        public IEltadorUiCommand ToggleHelpCommand { get; }

        /// <summary>
        /// Only assigned on Windows; on other platforms it stays null, which is why it is nullable
        /// and marked for Windows.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public IEltadorUiCommand? StandaloneExportCommand { get; }

        public IEltadorUiCommand StandaloneWebExportCommand { get; }

        public bool ChangeProjectionEnabled
        {
            get => _changeProjectionEnabled;
            private set => SetAndRaise(ChangeProjectionEnabledProperty, ref _changeProjectionEnabled, value);
        }

        public bool ChangeNavigationEnabled
        {
            get => _changeNavigationEnabled;
            private set => SetAndRaise(ChangeNavigationEnabledProperty, ref _changeNavigationEnabled, value);
        }

        public string ChangeNavigationTooltip
        {
            get => _changeNavigationTooltip;
            private set => SetAndRaise(ChangeNavigationTooltipProperty, ref _changeNavigationTooltip, value);
        }

        /// <summary>
        /// Order matters: services are resolved first, commands before DataContext is set (the
        /// command properties raise no change notification, so they must hold their values when
        /// bindings first read them), and all work on named controls such as ModeTabs follows
        /// InitializeComponent, which creates them.
        /// </summary>
        public ToolbarPanel()
        {
            AvaloniaContext.Current.Resolve(out _applicationState);
            // The handler is built weakly with a callback that detaches it from GuiModeChanged, so
            // the subscription goes through WeakEventHandler rather than a direct delegate on the
            // application state.
            _applicationState.GuiModeChanged += WeakEventHandler.Build<GuiModeChangedEventArgs>(
                OnGuiModeChanged, this, h => _applicationState.GuiModeChanged -= h);

            AvaloniaContext.Current.Resolve(out _apiCaptureState);
            AvaloniaContext.Current.Resolve(out _hmdState);
            AvaloniaContext.Current.Resolve(out _rendererActiveDocumentObserver);
            AvaloniaContext.Current.Resolve(out _viewExportManager);

            // Readonly fields must be assigned on every constructor path, so the designer path
            // sets empty values and returns before any command is resolved.
            if (Design.IsDesignMode)
            {
                InitializeComponent();

                _modeTabStrips = [];
                _guiModeTabStripItems = [];
                _guiModeCommands = ImmutableDictionary<GuiMode, ChangeApplicationModeCommand>.Empty;

                UpdateCommandToolbarVisibility();

                return;
            }

            // No property name is passed here, unlike the two registrations below, which each
            // watch a single property.
            PropertyChangedWeakEventManager.AddHandler(
                _rendererActiveDocumentObserver,
                OnActiveRendererDocumentChanged,
                this);

            PropertyChangedWeakEventManager.AddHandler(
                _apiCaptureState,
                ModeAvailabilityChanged,
                this,
                nameof(IApiCaptureState.IsAvailable));

            PropertyChangedWeakEventManager.AddHandler(
                _hmdState,
                ModeAvailabilityChanged,
                this,
                nameof(IHmdState.IsEnabled));

            _applicationState.GuiModeAvailabilityChanged += WeakEventHandler.Build<GuiModeAvailabilityChangedEventArgs>(
                OnGuiModeAvailablityChanged, this, h => _applicationState.GuiModeAvailabilityChanged -= h);

            // Every command is resolved with this panel passed as its Visual constructor argument;
            // the projection and navigation commands also receive the mode they apply.
            var parameterThisAsVisual = TypedParameter.From<Visual>(this);
            TakeScreenshotCommand = AvaloniaContext.Current.Resolve<TakeScreenshotCommand>(parameterThisAsVisual);
            BatchRenderingCommand = AvaloniaContext.Current.Resolve<BatchRenderingCommand>(parameterThisAsVisual);
            UploadSceneCommand = AvaloniaContext.Current.Resolve<UploadSceneCommand>(parameterThisAsVisual);
            VrayRenderingCommand = AvaloniaContext.Current.Resolve<VraySceneExportCommand>(parameterThisAsVisual);
            CapturePanoramaMonoCommand = AvaloniaContext.Current.Resolve<CapturePanoramaMonoCommand>(parameterThisAsVisual);
            CapturePanoramaStereoCommand = AvaloniaContext.Current.Resolve<CapturePanoramaStereoCommand>(parameterThisAsVisual);
            OpenVerasCommand = AvaloniaContext.Current.Resolve<OpenVerasCommand>(parameterThisAsVisual);

            PerspectiveProjectionCommand = AvaloniaContext.Current.Resolve<ChangeProjectionModeCommand>(
                parameterThisAsVisual, TypedParameter.From(ProjectionModes.Perspective));
            // Each projection and navigation command recomputes the aggregate flags whenever its
            // own executability changes.
            PerspectiveProjectionCommand.CanExecuteChanged += (_, _) => UpdateCommandAvailability();

            TwoPointProjectionCommand = AvaloniaContext.Current.Resolve<ChangeProjectionModeCommand>(
                parameterThisAsVisual, TypedParameter.From(ProjectionModes.TwoPointPerspective));
            TwoPointProjectionCommand.CanExecuteChanged += (_, _) => UpdateCommandAvailability();

            OrthographicProjectionCommand = AvaloniaContext.Current.Resolve<ChangeProjectionModeCommand>(
                parameterThisAsVisual, TypedParameter.From(ProjectionModes.Orthographic));
            OrthographicProjectionCommand.CanExecuteChanged += (_, _) => UpdateCommandAvailability();

            EnableFlyModeCommand = AvaloniaContext.Current.Resolve<ChangeNavigationModeCommand>(
                parameterThisAsVisual, TypedParameter.From(Eltador.RendererApi.EltadorAPI.MovementMode.Fly));
            EnableFlyModeCommand.CanExecuteChanged += (_, _) => UpdateCommandAvailability();

            EnableWalkModeCommand = AvaloniaContext.Current.Resolve<ChangeNavigationModeCommand>(
                parameterThisAsVisual, TypedParameter.From(Eltador.RendererApi.EltadorAPI.MovementMode.Walk));
            EnableWalkModeCommand.CanExecuteChanged += (_, _) => UpdateCommandAvailability();


            OpenVisualSettingsCommand = AvaloniaContext.Current.Resolve<OpenVisualSettingsCommand>(parameterThisAsVisual);
            OpenEltadorWindowSettingsCommand = AvaloniaContext.Current.Resolve<OpenEltadorWindowSettingsCommand>(parameterThisAsVisual);
            EnableOrDisableHmdCommand = AvaloniaContext.Current.Resolve<EnableOrDisableHmdCommand>(parameterThisAsVisual);
            MiniMapCommand = AvaloniaContext.Current.Resolve<MiniMapCommand>(parameterThisAsVisual);
            ToggleSafeFrameCommand = AvaloniaContext.Current.Resolve<ToggleSafeFrameCommand>(parameterThisAsVisual);
            ToggleHelpCommand = AvaloniaContext.Current.Resolve<ToggleHelpCommand>(parameterThisAsVisual);
            if (OperatingSystem.IsWindows())
            {
                StandaloneExportCommand = AvaloniaContext.Current.Resolve<StandaloneExportCommand>(parameterThisAsVisual);
            }
            StandaloneWebExportCommand = AvaloniaContext.Current.Resolve<StandaloneWebExportCommand>(parameterThisAsVisual);
            AIEnhancerCommand = AvaloniaContext.Current.Resolve<AIEnhancerCommand>(parameterThisAsVisual);

            // Runs once before the markup loads so the direct properties already hold their first
            // values when bindings attach.
            UpdateCommandAvailability();

            InitializeComponent();
            // The markup binds to the commands this panel holds.
            DataContext = this;

            _modeTabStrips = [ModeTabs, ImpactTab];

            // Untagged items (Tag null) are dropped here; SetSelectedModeTab uses them only as the
            // fallback selection of a strip.
            _guiModeTabStripItems = _modeTabStrips
                .SelectMany(ts => ts.Items)
                .OfType<TabStripItem>()
                .Where(c => c.Tag is GuiMode)
                .ToArray();

            // MeasurementSpectatorMode and RealityCapture (whose command refuses construction) get
            // no command, so indexing _guiModeCommands with them would throw;
            // Tabs_OnSelectionChanged relies on no tab carrying those tags.
            _guiModeCommands = Enum.GetValues<GuiMode>()
                .Where(m => m != GuiMode.MeasurementSpectatorMode && m != GuiMode.RealityCapture)
                .ToImmutableDictionary(
                    m => m,
                    m => AvaloniaContext.Current.Resolve<ChangeApplicationModeCommand>(
                        parameterThisAsVisual,
                        TypedParameter.From(m)));

            // Every overflow menu item must carry a GuiMode Tag, since the unboxing cast throws
            // otherwise; for the two modes without a command GetValueOrDefault leaves Command
            // null.
            foreach (var menuItem in ((MenuFlyout)AppModeOverflowButton.Flyout!).Items.Cast<MenuItem>())
            {
                menuItem.Command = _guiModeCommands.GetValueOrDefault((GuiMode)menuItem.Tag!);
            }

            // Sets each tagged tab's enabled and selected state from the current mode, then
            // applies toolbar visibility for that mode.
            UpdateGuiModeAvailability();
            UpdateCommandToolbarVisibility();

            if (OperatingSystem.IsMacOS())
            {
                GuiModeBuildingPerformance.IsVisible = GuiModeBuildingPerformance.IsEnabled = false;
            }

            // Same expression as in OnActiveRendererDocumentChanged; a null Source counts as no
            // valid document.
            ValidDocumentOpen = _rendererActiveDocumentObserver.Source?.SupportsEmbeddedData ?? false;

            // The converter compares every input with true, so the strips are enabled only when
            // capture is available, the headset is not enabled (the Not converter flips it) and a
            // valid document is open. Example: capture available, headset on becomes false,
            // document valid gives one false input, so the strips are disabled and
            // UpdateModeDisabledTooltip shows the VR-locked text.
            var isEnabledMultiBinding = new MultiBinding
            {
                Converter = new AllValuesEqualToConverter
                {
                    Value = true,
                },
                Bindings =
                {
                    new Binding(nameof(_apiCaptureState.IsAvailable))
                    {
                        Source = _apiCaptureState,
                    },
                    new Binding(nameof(_hmdState.IsEnabled))
                    {
                        Source = _hmdState,
                        Converter = global::Avalonia.Data.Converters.BoolConverters.Not,
                    },
                    new Binding
                    {
                        Source = this,
                        Path = nameof(ValidDocumentOpen),
                    },
                },
            };

            // The same binding object drives both strips, so they are always enabled or disabled
            // together.
            ModeTabs[!IsEnabledProperty] = isEnabledMultiBinding;
            ImpactTab[!IsEnabledProperty] = isEnabledMultiBinding;
            // The whole panel is disabled for as long as a view export reports itself in progress.
            this[!IsEnabledProperty] = new Binding(nameof(IViewExportManager.IsExportInProgress))
            {
                Source = _viewExportManager,
                Converter = global::Avalonia.Data.Converters.BoolConverters.Not,
            };

            VrModeButton.IsVisible = OperatingSystem.IsWindows();

            // Handled in the tunnel phase so the tab strips' own Left/Right key handling never
            // sees those keys and arrow presses cannot switch modes.
            ModeTabs.AddHandler(KeyDownEvent, ModeTabs_KeyDown, RoutingStrategies.Tunnel);
            ImpactTab.AddHandler(KeyDownEvent, ModeTabs_KeyDown, RoutingStrategies.Tunnel);
        }

        public bool ValidDocumentOpen
        {
            get => _validDocumentOpen;
            private set => SetAndRaise(ValidDocumentOpenProperty, ref _validDocumentOpen, value);
        }

        /// <summary>
        /// Invoke waits for the UI thread, so the tab selection and toolbar visibility are updated
        /// before the event source continues. Tabs_OnSelectionChanged skips the programmatic
        /// selection when the application state already reports the new mode.
        /// </summary>
        private void OnGuiModeChanged(object? sender, GuiModeChangedEventArgs e)
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                SetSelectedModeTab(e.NewMode);
                UpdateCommandToolbarVisibility();
            });
        }

        /// <summary>
        /// For each strip it selects the tab tagged with the mode, else the strip's untagged tab,
        /// else nothing. Example: with a mode that lives only in ImpactTab, ImpactTab selects that
        /// tab and ModeTabs falls back to its untagged tab.
        /// </summary>
        private void SetSelectedModeTab(GuiMode guiMode)
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                foreach (var tabStrip in _modeTabStrips)
                {
                    var items = tabStrip.Items.OfType<TabStripItem>();
                    var tabitem = items.FirstOrDefault(tabStripItem => tabStripItem.Tag is GuiMode gms && gms == guiMode)
                                  ?? items.FirstOrDefault(tabStripItem => tabStripItem.Tag is null);

                    tabStrip.SelectedItem = tabitem;
                }
            });
        }

        /// <summary>
        /// Returns null when no tab carries the mode, such as a mode reached only through the
        /// overflow menu.
        /// </summary>
        private TabStripItem? GetModeTabStripItem(GuiMode guiMode)
        {
            return _guiModeTabStripItems.FirstOrDefault(fe => fe.Tag is GuiMode gms && gms == guiMode);
        }

        private void ExpanderButton_IsCheckedChanged(object? sender, RoutedEventArgs e)
        {
            UpdateCommandToolbarVisibility();
        }

        /// <summary>
        /// In PaperModelCustomization only the header shows; in any other mode each other
        /// left-section control shows when its IsSupported value is true. Both sections stay
        /// visible unless the expander is explicitly unchecked, because a null IsChecked also
        /// counts as expanded.
        /// </summary>
        private void UpdateCommandToolbarVisibility()
        {
            PaperModelCustomizationHeader.IsVisible = _applicationState.GuiMode == GuiMode.PaperModelCustomization;

            foreach (var control in CommandToolBar.LeftSection)
            {
                if (control != PaperModelCustomizationHeader)
                {
                    control.IsVisible = GetIsSupported(control) && !PaperModelCustomizationHeader.IsVisible;
                }
            }

            CommandToolBar.IsLeftSectionVisible = CommandToolBar.IsRightSectionVisible = 
                ExpanderButton.IsChecked != false;
        }

        /// <summary>
        /// Posted without waiting; only the tab of the mode named in the event changes its enabled
        /// state, and the shared strip tooltip is recomputed.
        /// </summary>
        private void OnGuiModeAvailablityChanged(object? sender, GuiModeAvailabilityChangedEventArgs e)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                UpdateModeDisabledTooltip();
                SetModeElementEnabled(e.Mode, e.IsAvailable);
            });
        }

        private void SetModeElementEnabled(GuiMode guiMode, bool isEnabled)
        {
            var item = GetModeTabStripItem(guiMode);
            if (item is not null)
            {
                item.IsEnabled = isEnabled;
            }
        }

        /// <summary>
        /// Shared by the capture and headset notifications; it only refreshes the tooltip, because
        /// the strips' enabled state already follows the multibinding.
        /// </summary>
        private void ModeAvailabilityChanged(object? sender, EventArgs e)
        {
            Dispatcher.UIThread.InvokeAsync(UpdateModeDisabledTooltip);
        }

        /// <summary>
        /// Updates the document flag that feeds the multibinding, then the tooltip that explains
        /// why the strips may be disabled.
        /// </summary>
        private void OnActiveRendererDocumentChanged(object? sender, EventArgs e)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                ValidDocumentOpen = _rendererActiveDocumentObserver.Source?.SupportsEmbeddedData ?? false;
                UpdateModeDisabledTooltip();
            });
        }

        /// <summary>
        /// Only the first added item's Tag is considered; untagged tabs and the mode already active
        /// are ignored. The finally block re-syncs every tab from the real mode, so if the command
        /// throws or leaves the mode unchanged, the user's clicked tab is deselected again.
        /// </summary>
        private async void Tabs_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.OfType<Control>().Select(c => c.Tag).FirstOrDefault() is GuiMode guiMode
                && _applicationState.GuiMode != guiMode
               )
            {
                try
                {
                    await _guiModeCommands[guiMode].ExecuteAsync(null!);
                }
                finally
                {
                    UpdateGuiModeAvailability();
                }
            }
        }

        /// <summary>
        /// The current mode's tab stays enabled even when CanEnterGuiMode reports false for it; all
        /// other tabs depend on CanEnterGuiMode. Only the current mode's tab ends up selected.
        /// </summary>
        private void UpdateGuiModeAvailability()
        {
            foreach (var guiModeTabStripItem in _guiModeTabStripItems)
            {
                var guiMode = (GuiMode)guiModeTabStripItem.Tag!;
                guiModeTabStripItem.IsEnabled = _applicationState.GuiMode == guiMode || _applicationState.CanEnterGuiMode(guiMode);
                guiModeTabStripItem.IsSelected = _applicationState.GuiMode == guiMode;
            }
        }

        /// <summary>
        /// Checks run in priority order, so only the first matching reason is shown: headset,
        /// capture in progress, no document supporting embedded data, inaccessible document, else
        /// no tooltip. Example: headset on while a capture runs shows only the VR-locked text.
        /// Every strip receives the same tooltip.
        /// </summary>
        private void UpdateModeDisabledTooltip()
        {
            foreach (var modeTabStrip in _modeTabStrips)
            {
                if (_hmdState.IsEnabled)
                {
                    modeTabStrip.SetValue(ToolTip.TipProperty, LocalizedCommands.CommandLockedInVR_HelpText);
                }
                else if (!_apiCaptureState.IsAvailable)
                {
                    modeTabStrip.SetValue(ToolTip.TipProperty, LocalizedCommands.Shared_Error_DisabledWhileCaptureInProgress_Body);
                }
                else if (_rendererActiveDocumentObserver.Source?.SupportsEmbeddedData != true)
                {
                    modeTabStrip.SetValue(ToolTip.TipProperty, LocalizedCommands.Shared_Error_NoActiveDocument_ModeDisabled_Body);
                }
                else if (_rendererActiveDocumentObserver.IsSourceAccessible == false)
                {
                    modeTabStrip.SetValue(ToolTip.TipProperty, LocalizedCommands.Shared_Locked_NoDocument_Body);
                }
                else
                {
                    modeTabStrip.SetValue(ToolTip.TipProperty, null);
                }
            }
        }

        private void ModeTabs_KeyDown(object? sender, KeyEventArgs e)
        {
            // Only Left and Right are swallowed; every other key reaches the tab strips normally.
            e.Handled = e.Key == global::Avalonia.Input.Key.Left || e.Key == global::Avalonia.Input.Key.Right;
        }

        /// <summary>
        /// Projection can change when any of the three projection commands can execute, navigation
        /// when fly or walk can. Example: fly and walk both unable to execute make
        /// ChangeNavigationEnabled false, and the tooltip switches to the orthographic-lock text.
        /// </summary>
        private void UpdateCommandAvailability()
        {
            ChangeProjectionEnabled =
                PerspectiveProjectionCommand.CanExecute(null) ||
                TwoPointProjectionCommand.CanExecute(null) ||
                OrthographicProjectionCommand.CanExecute(null);

            ChangeNavigationEnabled =
                EnableFlyModeCommand.CanExecute(null) ||
                EnableWalkModeCommand.CanExecute(null);

            ChangeNavigationTooltip = ChangeNavigationEnabled
                ? Miscellaneous.Navigation_HelpText
                : LocalizedCommands.CommandLockedInOrtho_HelpText;
        }
    }
}
