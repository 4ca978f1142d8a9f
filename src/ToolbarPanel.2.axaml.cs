/*
 * Builds and keeps in sync the toolbar that switches application modes and runs view, capture and
 * export commands. The constructor resolves shared state objects and commands from the container.
 * It wires weak change handlers, creates the child controls and maps each mode to a mode-change
 * command. Afterwards, four sources drive the UI: mode changes, mode-availability events,
 * active-document changes and capture or headset state changes. Each handler marshals onto the UI
 * thread before touching controls. Tab enabled state is driven twice, by a shared multi-binding
 * over capture, headset and document state and by per-mode availability, while tooltips explain
 * why the tabs are locked.
 */
using System;
using System.Linq;
using Autofac;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Eltador.AvaloniaTheme;
using Eltador.BasicTypes;
using Eltador.Cad;
using Eltador.Hmd;
using Eltador.Localization;
using Eltador.RendererApi;
using Eltador.RendererHost.Commands;
using Eltador.Renderer;
using Eltador.Versioning;
using Eltador.Views;
using Eltador.ViewModels;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.ViewManagement;
using System.Collections.Immutable;

namespace Eltador.RendererHost
{
    /// <summary>
    /// A docked panel at the top of the 3D Renderer window containing toolbar controls
    /// </summary>
    public partial class ToolbarPanel : UserControl
    {
        /// <summary>
        /// Creates a new panel at the top of the window
        /// </summary>
        public ToolbarPanel()
        {
            // The application state is resolved before the design-mode branch because
            // UpdateCommandToolbarVisibility reads its current mode even in the designer.
            AvaloniaContext.Current.Resolve(out _applicationState);

            // The weak handler keeps the application state's event from holding this control
            // alive, and its last argument is how the handler is later detached from that event.
            _applicationState.GuiModeChanged += WeakEventHandler.Build<GuiModeChangedEventArgs>(OnGuiModeChanged, this, handler => _applicationState.GuiModeChanged -= handler);

            AvaloniaContext.Current.Resolve(out _apiCaptureState);
            AvaloniaContext.Current.Resolve(out _hmdState);
            AvaloniaContext.Current.Resolve(out _rendererActiveDocumentObserver);
            AvaloniaContext.Current.Resolve(out _viewExportManager);

            // The design-time branch gives the collections empty values so that later code and
            // bindings find no nulls, and it returns before any subscriptions or command
            // resolution.
            if (Design.IsDesignMode)
            {
                InitializeComponent();

                // Avoid crash in the designer
                _modeTabStrips = [];
                _guiModeTabStripItems = [];
                _guiModeCommands = ImmutableDictionary<GuiMode, ChangeApplicationModeCommand>.Empty;

                UpdateCommandToolbarVisibility();

                return;
            }

            // These weak subscriptions are skipped in design mode, and the two filtered by
            // property name react only to that one property changing.
            PropertyChangedWeakEventManager.AddHandler(_rendererActiveDocumentObserver, OnActiveRendererDocumentChanged, this);
            PropertyChangedWeakEventManager.AddHandler(_apiCaptureState, ModeAvailabilityChanged, this, nameof(IApiCaptureState.IsAvailable));
            PropertyChangedWeakEventManager.AddHandler(_hmdState, ModeAvailabilityChanged, this, nameof(IHmdState.IsEnabled));
            _applicationState.GuiModeAvailabilityChanged += WeakEventHandler.Build<GuiModeAvailabilityChangedEventArgs>(OnGuiModeAvailablityChanged, this, handler => _applicationState.GuiModeAvailabilityChanged -= handler);

            // Attribute the first command to fire the command registry event to this control by
            // passing a visual tree parameter. This value will be reused by later commands since
            // the instances are shared and track their relative time.
            var parameterThisAsVisual = TypedParameter.From<Visual>(this);
            
            // Every command gets the same visual parameter, and UpdateCommandAvailability below
            // queries several of them, so they must all be resolved before that call.
            TakeScreenshotCommand = AvaloniaContext.Current.Resolve<TakeScreenshotCommand>(parameterThisAsVisual);
            BatchRenderingCommand = AvaloniaContext.Current.Resolve<BatchRenderingCommand>(parameterThisAsVisual);
            UploadSceneCommand = AvaloniaContext.Current.Resolve<UploadSceneCommand>(parameterThisAsVisual);
            VrayRenderingCommand = AvaloniaContext.Current.Resolve<VraySceneExportCommand>(parameterThisAsVisual);
            CapturePanoramaMonoCommand = AvaloniaContext.Current.Resolve<CapturePanoramaMonoCommand>(parameterThisAsVisual);
            CapturePanoramaStereoCommand = AvaloniaContext.Current.Resolve<CapturePanoramaStereoCommand>(parameterThisAsVisual);
            OpenVerasCommand = AvaloniaContext.Current.Resolve<OpenVerasCommand>(parameterThisAsVisual);
            PerspectiveProjectionCommand = AvaloniaContext.Current.Resolve<ChangeProjectionModeCommand>(parameterThisAsVisual, TypedParameter.From(ProjectionModes.Regular));
            // The three projection commands and two navigation commands share one handler per
            // group, so any of them changing its executability reports through the same path.
            PerspectiveProjectionCommand.CanExecuteChanged += OnCanExecuteChangedProjectionProjection;
            TwoPointProjectionCommand = AvaloniaContext.Current.Resolve<ChangeProjectionModeCommand>(parameterThisAsVisual, TypedParameter.From(ProjectionModes.Spherical));
            TwoPointProjectionCommand.CanExecuteChanged += OnCanExecuteChangedProjectionProjection;
            OrthographicProjectionCommand = AvaloniaContext.Current.Resolve<ChangeProjectionModeCommand>(parameterThisAsVisual, TypedParameter.From(ProjectionModes.Ortho));
            OrthographicProjectionCommand.CanExecuteChanged += OnCanExecuteChangedProjectionProjection;
            EnableFlyModeCommand = AvaloniaContext.Current.Resolve<ChangeNavigationModeCommand>(parameterThisAsVisual, TypedParameter.From(EltadorAPI.MovementMode.FlyMove));
            EnableFlyModeCommand.CanExecuteChanged += OnCanExecuteChangedNavigationMode;
            EnableWalkModeCommand = AvaloniaContext.Current.Resolve<ChangeNavigationModeCommand>(parameterThisAsVisual, TypedParameter.From(EltadorAPI.MovementMode.WalkMove));
            EnableWalkModeCommand.CanExecuteChanged += OnCanExecuteChangedNavigationMode;
            OpenVisualSettingsCommand = AvaloniaContext.Current.Resolve<OpenVisualSettingsCommand>(parameterThisAsVisual);
            OpenEltadorWindowSettingsCommand = AvaloniaContext.Current.Resolve<OpenEltadorWindowSettingsCommand>(parameterThisAsVisual);
            EnableOrDisableHmdCommand = AvaloniaContext.Current.Resolve<EnableOrDisableHmdCommand>(parameterThisAsVisual);
            MiniMapCommand = AvaloniaContext.Current.Resolve<MiniMapCommand>(parameterThisAsVisual);
            ToggleSafeFrameCommand = AvaloniaContext.Current.Resolve<ToggleSafeFrameCommand>(parameterThisAsVisual);
            ToggleHelpCommand = AvaloniaContext.Current.Resolve<ToggleHelpCommand>(parameterThisAsVisual);

            // The live-link and standalone export commands are resolved only on Windows, and
            // IsEnvisionLiveLinkSupported is set true only inside this branch.
            if (OperatingSystem.IsWindows())
            {
                EnvisionLiveLinkCommand = AvaloniaContext.Current.Resolve<EnvisionLiveLinkCommand>(parameterThisAsVisual);
                StandaloneExportCommand = AvaloniaContext.Current.Resolve<StandaloneExportCommand>(parameterThisAsVisual);

                // Envision LiveLink is not supported with version 7 of this host CAD.
                AvaloniaContext.Current.Resolve(out ICadEnvironment cadEnvironment);
                // Support is withheld only when both conditions match: the host CAD is that one
                // enum value and its semantic version string begins with the shown prefix; any
                // other host or version passes.
                if (cadEnvironment.HostCad != HostCad.Rhino || !cadEnvironment.CadVersionInformation.ToSemanticString().StartsWith("7."))
                {
                    IsEnvisionLiveLinkSupported = true;
                }
            }

            StandaloneWebExportCommand = AvaloniaContext.Current.Resolve<StandaloneWebExportCommand>(parameterThisAsVisual);

            AIEnhancerCommand = AvaloniaContext.Current.Resolve<AIEnhancerCommand>(parameterThisAsVisual);

            UpdateCommandAvailability();

            // Everything below reads named controls, which exist only after InitializeComponent
            // has run.
            InitializeComponent();

            // The menu-item instance is resolved with the overflow button as its control parameter
            // and the standalone button's instance with the button itself; each control also uses
            // its command as its DataContext.
            OpenNotificationsCommand openNotificationsCommand = AvaloniaContext.Current.Resolve<OpenNotificationsCommand>(TypedParameter.From<Control>(WindowSettingsOverflowButton));
            NotificationsMenuItem.DataContext = NotificationsMenuItem.Command = openNotificationsCommand;
            NotificationsButton.DataContext = NotificationsButton.Command = AvaloniaContext.Current.Resolve<OpenNotificationsCommand>(TypedParameter.From<Control>(NotificationsButton));

            _modeTabStrips = new[] { ModeTabs, ImpactTab };
            // Only tab items whose Tag is a GuiMode are collected from both strips, and this list
            // is what lookups, selection and enabling iterate over.
            _guiModeTabStripItems = [.. _modeTabStrips.SelectMany(x => x.Items).OfType<TabStripItem>().Where(e => e.Tag is GuiMode)];

            // Modes are first filtered by registration or edition, so a mode like the panorama
            // ones gets no command outside that edition; the remaining modes then get a command
            // tied to the tab strip they live in, or to none.
            _guiModeCommands = Enum
                .GetValues<GuiMode>()
                .Where(guiMode => guiMode switch
                {
                    GuiMode.GuiModePrintSettings => AvaloniaContext.Current.IsRegistered<PhotoCaptureHost>(),
                    GuiMode.GuiModePanoramaMono
                    or GuiMode.GuiModePanoramaStereo => ApplicationVersions.Edition == ApplicationEdition.Enterprise,
                    GuiMode.GuiModeEmbeddedData
                    or GuiMode.GuiModeMaterialEditor => AvaloniaContext.Current.IsRegistered<IPatchableSceneDocument>(),
                    _ => true
                })
                .ToImmutableDictionary(x => x, x => x switch
                {
                    GuiMode.GuiModeRendererMain => AvaloniaContext.Current.Resolve<ChangeApplicationModeCommand>(TypedParameter.From(x), TypedParameter.From<Control?>(null), TypedParameter.From<TabStrip?>(null)),
                    GuiMode.GuiModeModelBuild or GuiMode.GuiModePrintSettings => AvaloniaContext.Current.Resolve<ChangeApplicationModeCommand>(TypedParameter.From(x), TypedParameter.From<Control?>(ModeTabs), TypedParameter.From(ModeTabs)),
                    GuiMode.GuiModeBuildingPerformance => AvaloniaContext.Current.Resolve<ChangeApplicationModeCommand>(TypedParameter.From(x), TypedParameter.From<Control?>(ImpactTab), TypedParameter.From<TabStrip?>(ImpactTab)),
                    _ => AvaloniaContext.Current.Resolve<ChangeApplicationModeCommand>(TypedParameter.From(x), null, null)
                });

            // Every overflow item must be a MenuItem tagged with a GuiMode; GetValueOrDefault
            // leaves the Command null for modes filtered out above.
            foreach (MenuItem moreMenuItem in ((MenuFlyout)AppModeOverflowButton.Flyout).Items.Cast<MenuItem>())
            {
                moreMenuItem.Command = _guiModeCommands.GetValueOrDefault((GuiMode)moreMenuItem.Tag);
            }

            // This runs after the dictionaries and tab list exist, since it enumerates the
            // collected tab items.
            UpdateGuiModeAvailability();
            UpdateCommandToolbarVisibility();

            // In preparation for the build performance mode, we currently disable that mode for macOS
            if (OperatingSystem.IsMacOS())
            {
                // Both visibility and enabled state are cleared so the tab can neither be seen nor
                // reached.
                GuiModeBuildingPerformance.IsVisible = GuiModeBuildingPerformance.IsEnabled = false;
            }

            // The initial value is set before the binding below is created, because change
            // notifications only cover later document switches.
            ValidDocumentOpen = _rendererActiveDocumentObserver.Source?.SupportsEmbeddedData ?? false;

            // The headset input is inverted, so the tabs unlock only when capture is available, no
            // headset is enabled and a valid document is open; for example, enabling the headset
            // turns the second input false and disables both strips.
            MultiBinding modeUnlockedBinding = new()
            {
                Converter = new AllValuesEqualToConverter
                {
                    Value = true
                },
                Bindings =
                {
                    new Binding(nameof(IApiCaptureState.IsAvailable)){Source = _apiCaptureState},
                    new Binding(nameof(IHmdState.IsEnabled)){Source = _hmdState, Converter = BoolConverters.Not},
                    new Binding(){Source = this, Path = ValidDocumentOpenProperty.Name}
                }
            };

            // Both strips share one binding definition, so they always lock and unlock together.
            ModeTabs[!InputElement.IsEnabledProperty] = modeUnlockedBinding;
            ImpactTab[!InputElement.IsEnabledProperty] = modeUnlockedBinding;

            // The whole panel, including all its commands, is disabled while an export is running.
            this[!InputElement.IsEnabledProperty] = new Binding(nameof(IViewExportManager.IsExportInProgress))
            {
                Source = _viewExportManager,
                Converter = BoolConverters.Not
            };

            VrModeButton.IsVisible = OperatingSystem.IsWindows();

            // Tunnel routing lets this handler see the key before the tab strip's own keyboard
            // handling does.
            ModeTabs.AddHandler(KeyDownEvent, ModeTabs_KeyDown, RoutingStrategies.Tunnel);
            ImpactTab.AddHandler(KeyDownEvent, ModeTabs_KeyDown, RoutingStrategies.Tunnel);
        }

        /// <summary>
        /// Is a document open that supports embedded data
        /// </summary>
        public bool ValidDocumentOpen
        {
            get => _validDocumentOpen;
            // SetAndRaise raises the property change that the multi-binding's third input listens
            // to.
            private set => SetAndRaise(ValidDocumentOpenProperty, ref _validDocumentOpen, value);
        }

        /// <summary>
        /// Mode changes may arrive off the UI thread, so the tab selection and toolbar visibility
        /// are updated inside a dispatcher call.
        /// </summary>
        private void OnGuiModeChanged(object? sender, GuiModeChangedEventArgs e)
            => Dispatcher.UIThread.Invoke(() =>
            {
                SetSelectedModeTab(e.NewMode);

                UpdateCommandToolbarVisibility();
            });

        /// <summary>
        /// Both strips are given the same item, or null when the mode has no tab; unchanged
        /// assignments are skipped to avoid extra selection events.
        /// </summary>
        private void SetSelectedModeTab(GuiMode guiMode)
            => Dispatcher.UIThread.Invoke(() =>
            {
                TabStripItem? tabStripItem = GetModeTabStripItem(guiMode);

                foreach (var modeTabStrip in _modeTabStrips)
                {
                    if (modeTabStrip.SelectedItem != tabStripItem)
                    {
                        modeTabStrip.SelectedItem = tabStripItem;
                    }
                }

                PaperModelCustomizationHeader.IsVisible = guiMode == GuiMode.GuiModePrintSettings;
            });

        /// <summary>
        /// Returns null when no collected tab is tagged with that mode, for example the main
        /// renderer mode if it has no tab.
        /// </summary>
        private TabStripItem? GetModeTabStripItem(GuiMode guiMode) 
            => _guiModeTabStripItems.FirstOrDefault(fe => fe.Tag is GuiMode g && g == guiMode);

        private void ExpanderButton_IsCheckedChanged(object sender, RoutedEventArgs e)
            => UpdateCommandToolbarVisibility();

        /// <summary>
        /// Derives header and section visibility from the current mode and the expander state; it
        /// is called on mode change, on expander toggle and during construction.
        /// </summary>
        private void UpdateCommandToolbarVisibility()
        {
            PaperModelCustomizationHeader.IsVisible = _applicationState.GuiMode is GuiMode.GuiModePrintSettings;

            foreach (Control control in CommandToolBar.LeftSection)
            {
                // Only the PaperModelCustomization header will be shown when in the print settings mode.
                // Otherwise, the usual left section is visible.
                if (control != PaperModelCustomizationHeader)
                {
                    // In print settings mode every other left-section control is hidden; otherwise
                    // each control shows according to GetIsSupported.
                    control.IsVisible = GetIsSupported(control) && !PaperModelCustomizationHeader.IsVisible;
                }
            }

            // IsChecked is a nullable bool, so an indeterminate expander also counts as expanded;
            // only an explicit false hides both sections.
            CommandToolBar.IsLeftSectionVisible = CommandToolBar.IsRightSectionVisible = ExpanderButton.IsChecked != false;
        }

        private void OnGuiModeAvailablityChanged(object? sender, GuiModeAvailabilityChangedEventArgs e)
        {
            // Tooltips are refreshed first, and then only the tab of the reported mode changes its
            // enabled state.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                UpdateModeDisabledTooltip();

                SetModeElementEnabled(e.Mode, e.IsAvailable);
            });
        }

        /// <summary>
        /// Enables or disables the GUI element corresponding to a particular enVMode.
        /// </summary>
        /// <param name="guiMode">The identifier of the GUI state being changed.</param>
        /// <param name="isEnabled">Indicates whether the GUI should be displayed as "allowed".</param>
        private void SetModeElementEnabled(GuiMode guiMode, bool isEnabled)
        {
            var tabStripItem = GetModeTabStripItem(guiMode);
            
            if (tabStripItem != null)
            {
                tabStripItem.IsEnabled = isEnabled;
            }
        }

        /// <summary>
        /// Capture and headset changes need only the tooltip text refreshed here, because the
        /// multi-binding already updates the tabs' enabled state.
        /// </summary>
        private void ModeAvailabilityChanged(object? sender, EventArgs e)
            => Dispatcher.UIThread.InvokeAsync(
                UpdateModeDisabledTooltip);

        /// <summary>
        /// Called when the renderer's active document changes, typically due to the user selecting a document to open or an imported doc
        /// has been set as the active doc.
        /// Document selection changes also affect the validity of accessing document-oriented UI.
        /// </summary>
        /// <param name="sender">The sender for the event</param>
        /// <param name="e">TheEventArgs for the event</param>
        private void OnActiveRendererDocumentChanged(object? sender, EventArgs e)
            => Dispatcher.UIThread.InvokeAsync(() =>
            {
                // A missing source counts as no valid document, which feeds the multi-binding and
                // the tooltip below.
                ValidDocumentOpen = _rendererActiveDocumentObserver.Source?.SupportsEmbeddedData ?? false;

                UpdateModeDisabledTooltip();
            });

        private async void Tabs_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // Selections without a GuiMode tag, or for the mode already active, do nothing; that
            // includes the selection SetSelectedModeTab applies after a mode change, so the
            // command does not run twice.
            if (e.AddedItems.OfType<Control>().Select(c => c.Tag).FirstOrDefault() is not GuiMode newMode ||
                _applicationState.GuiMode == newMode)
            {
                return;
            }

            try
            {
                await _guiModeCommands[newMode].ExecuteAsync(null);
            }
            finally
            {
                // This runs even if the command throws or does not switch, so each tab's selected
                // and enabled state is reset to match the mode that is actually active.
                UpdateGuiModeAvailability();
            }
        }

        private void ModeTabs_KeyDown(object? sender, KeyEventArgs e)
        {
            // The left and right arrow keys would otherwise switch between the mode tabs,
            // so we mark them handled here.
            e.Handled = e.Key is Key.Left or Key.Right;
        }

        /// <summary>
        /// Update the enabled state of mode switch elements
        /// </summary>
        private void UpdateGuiModeAvailability()
        {
            foreach (TabStripItem tabStripItem in _guiModeTabStripItems)
            {
                GuiMode guiMode = (GuiMode)tabStripItem.Tag!;
                // The active mode's tab stays enabled even when CanEnterGuiMode reports false for
                // it, so the current tab never greys out.
                tabStripItem.IsEnabled = _applicationState.GuiMode == guiMode || _applicationState.CanEnterGuiMode(guiMode);
                // Set the selected state manually as well so that the styling selector for the tab is updated
                tabStripItem.IsSelected = _applicationState.GuiMode == guiMode;
            }
        }

        /// <summary>
        /// Update the tooltips of the disabled mode tabs
        /// </summary>
        private void UpdateModeDisabledTooltip()
        {
            // The checks run in priority order and only the first match sets the tooltip; for
            // example, with the headset enabled and a capture running, the headset message wins.
            foreach (var tabStrip in _modeTabStrips)
            {
                // VR is enabled, no interaction is possible
                if (_hmdState.IsEnabled)
                {
                    tabStrip.SetValue(ToolTip.TipProperty, Localization.Commands.CommandLockedInVR_HelpText);
                }
                // API Capture is in progress, no interaction is possible
                else if (!_apiCaptureState.IsAvailable)
                {
                    tabStrip.SetValue(ToolTip.TipProperty, Localization.Commands.Shared_Error_DisabledWhileCaptureInProgress_Body);
                }
                // No document is open in Renderer
                else if (_rendererActiveDocumentObserver.Source?.SupportsEmbeddedData != true)
                {
                    tabStrip.SetValue(ToolTip.TipProperty, Localization.Commands.Shared_Error_NoActiveDocument_ModeDisabled_Body);
                }
                // The source of the active document is not accessible
                else if (_rendererActiveDocumentObserver.IsSourceAccessible == false)
                {
                    tabStrip.SetValue(ToolTip.TipProperty, Localization.Commands.Shared_Locked_NoDocument_Body);
                }
                // Otherwise, no tooltip
                else
                {
                    tabStrip.SetValue(ToolTip.TipProperty, null);
                }
            }
        }
        /// <summary>
        /// A group counts as enabled if any of its commands can execute; when neither fly nor walk
        /// can execute, the navigation tooltip switches to the orthographic-lock text.
        /// </summary>
        private void UpdateCommandAvailability()
        {
            ChangeProjectionEnabled = PerspectiveProjectionCommand.CanExecute(null) || TwoPointProjectionCommand.CanExecute(null) || OrthographicProjectionCommand.CanExecute(null);
            ChangeNavigationEnabled = EnableFlyModeCommand.CanExecute(null) || EnableWalkModeCommand.CanExecute(null);
            ChangeNavigationTooltip = ChangeNavigationEnabled ? Miscellaneous.Navigation_HelpText : Localization.Commands.CommandLockedInOrtho_HelpText;
        }
    }
}
