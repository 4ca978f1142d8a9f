/*
 * Binds a UI command to one ProjectionModes value and reflects whether that projection is in
 * effect, drawing on the shared command state, camera sync, HMD state, the ProjectionMode setting
 * and the GUI mode. Every subscribed event ends in SetAvailability, which recomputes IsEnabled and
 * derives IsActive from GetActiveProjectionMode. Executing stores the mode in the current settings
 * data and then saves the visual settings into the active preset.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Eltador.AvaloniaTheme;
using Eltador.BasicTypes;
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.Hmd;
using Eltador.Localization;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.ViewModels.Renderer;

namespace Eltador.RendererHost.Commands
{
    public sealed class ChangeProjectionModeCommand : EltadorUiCommand
    {
        private readonly ICommandState _commandState;
        private readonly ProjectionModes _projectionMode;
        private readonly ICameraSyncState _cameraSyncState;
        private readonly IHmdState _hmdState;
        private readonly ObservableSettingsData _settingsData;
        private readonly VisualSettingsManager _visualSettingsManager;
        private readonly IApplicationState _applicationState;

        protected override string CommandObserverNameOverride
        {
            get
            {
                // Spaces left by the converter are stripped, so the observer name is a single
                // token of the form "Enter" + converted name + "ProjectionModeCommand".
                string projectionMode = CamelCaseConverter.Convert(_projectionMode.ToString()).Replace(" ", string.Empty);
                return "Enter" + projectionMode + "ProjectionModeCommand";
            }
        }
        public ChangeProjectionModeCommand(Visual owner, ILogger logger, Func<IEltadorUiCommand, ICommandState> commandStateFactory, ProjectionModes projectionMode, ICameraSyncState cameraSyncState, IHmdState hmdState, ISettingsDataProvider settingsDataProvider, VisualSettingsManager visualSettingsManager, IApplicationState applicationState, IAutoQaPerformanceLogger autoQaPerformanceLogger)
            : base(owner, logger, autoQaPerformanceLogger)
        {
            // The factory result is narrowed by three chained requirements before its IsEnabled
            // becomes the first condition in SetAvailability.
            _commandState = commandStateFactory(this).RequiresApiCaptureState(true).RequiresRendererDocument(true, true).IsLockedInVR(true);
            _commandState.CommandStateChanged += OnSetAvailability;
            _settingsData = settingsDataProvider.CurrentSettingsData;
            _settingsData.SettingChanged += WeakEventHandler.Build<SettingChangedEventArgs>(OnSettingChanged, this,
                h => _settingsData.SettingChanged -= h);
            _projectionMode = projectionMode;
            _cameraSyncState = cameraSyncState;
            _hmdState = hmdState;
            _visualSettingsManager = visualSettingsManager;
            _applicationState = applicationState;
            // Overwritten two-point and orthographic values are watched because
            // GetActiveProjectionMode can report an overwritten mode instead of the setting.
            PropertyChangedWeakEventManager.AddHandler(_cameraSyncState, OnSetAvailability, this, nameof(ICameraSyncState.SyncHostAppToEltador),
                nameof(ICameraSyncState.OverwrittenTwoPointPerspective), nameof(ICameraSyncState.OverwrittenOrthographicWindow));
            // A GUI mode change can toggle both the orthographic restriction and the Impact
            // fallback, so it also triggers a recompute.
            _applicationState.GuiModeChanged += WeakEventHandler.Build<GuiModeChangedEventArgs>(OnSetAvailability,
                this, h => _applicationState.GuiModeChanged -= h);
            SetAvailability();
            ToolTip = VisualSettings.Rendering_Camera_Projection_HelpText;
            switch (_projectionMode)
            {
                case ProjectionModes.Perspective:
                    Title = VisualSettings.Rendering_Camera_Projection_Perspective_Name;
                    break;
                case ProjectionModes.TwoPoint: 
                    Title = VisualSettings.Rendering_Camera_Projection_TwoPoint_Name;
                    break;
                case ProjectionModes.Orthographic: 
                    Title = VisualSettings.Rendering_Camera_Projection_Orthographic_Name;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(projectionMode));
            }
        }

        private void OnSettingChanged(object sender, SettingChangedEventArgs e)
        {
            // Changes to any other setting are ignored.
            if (e.SettingType == typeof(Setting.ProjectionMode))
                SetAvailability();
        }

        private void OnSetAvailability(object sender, EventArgs e)
        {
            SetAvailability();
        }

        private void SetAvailability()
        {
            // Orthographic is the only mode whose availability depends on GUI mode: it is disabled
            // while GuiMode is Impact, whereas Perspective and TwoPoint always pass that clause.
            IsEnabled = _commandState.IsEnabled && !_cameraSyncState.SyncHostAppToEltador &&
                        (_projectionMode != ProjectionModes.Orthographic || _applicationState.GuiMode != GuiMode.Impact);
            IsActive = _projectionMode == GetActiveProjectionMode();
        }

        private ProjectionModes GetActiveProjectionMode()
        {
            // With the HMD enabled, Perspective is reported as active regardless of any overwrite
            // or setting.
            if (_hmdState.IsEnabled) 
                return ProjectionModes.Perspective;
            // Precedence is HMD, then an overwritten mode from camera sync, then the stored
            // setting; e.g. an overwritten TwoPoint under Impact is returned as TwoPoint, while an
            // overwritten Orthographic under Impact becomes Perspective.
            ProjectionModes? overwritten = _cameraSyncState.GetOverwrittenProjectionMode();
            if (overwritten.HasValue)
                // User has requested orthographic mode, but current GUI mode does not support this mode
                // Using perspective mode as replacement
                return overwritten.Value == ProjectionModes.Orthographic &&  _applicationState.GuiMode == GuiMode.Impact ? ProjectionModes.Perspective : overwritten.Value;
            return _settingsData.GetSetting<Setting.ProjectionMode>().Value.Value;
        }

        protected override async Task OnExecuteAsync(object parameter)
        {
            _settingsData.SetValue<Setting.ProjectionMode, ProjectionModes>(_projectionMode);
            // The setting is written first, then the visual settings are saved into the active
            // preset and awaited, so execution completes only after the save.
            await _visualSettingsManager.SaveVisualSettingsIntoActivePresetAsync();
        }

        public override string ToString()
        {
            return $"{GetType().Name}{_projectionMode}";
        }
    }
}
