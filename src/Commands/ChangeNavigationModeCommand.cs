/*
 * Binds a UI command to one EltadorAPI.MovementMode, Fly or Walk only, and keeps IsActive and
 * IsEnabled in step with the navigation state, the camera-sync state and a shared command state,
 * all of which funnel into SetAvailability. Executing writes the mode into
 * INavigationState.ActiveMode and completes synchronously; the active flag follows through the
 * ActiveMode change notification rather than being set by the execute call.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Eltador.AvaloniaTheme;
using Eltador.FileSystem;
using Eltador.Localization;
using Eltador.RendererApi;
using Eltador.RendererHost.RendererState;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.ViewModels.Renderer;

namespace Eltador.RendererHost.Commands
{
    public sealed class ChangeNavigationModeCommand : EltadorUiCommand
    {
        private readonly ICommandState _commandState;
        private readonly EltadorAPI.MovementMode _mode;
        private readonly INavigationState _navigationState;
        private readonly ICameraSyncState _cameraSyncState;

        protected override string CommandObserverNameOverride
        {
            get
            {
                // Only the part of the enum name before the first underscore is used; Walk has
                // none, so the name becomes "Enter" + Convert("Walk") + "NavigationModeCommand".
                string mode = CamelCaseConverter.Convert(_mode.ToString().Split('_')[0]);
                return "Enter" + mode + "NavigationModeCommand";
            }
        }
        public ChangeNavigationModeCommand(Visual owner, ILogger logger, Func<IEltadorUiCommand, ICommandState> commandStateFactory, EltadorAPI.MovementMode mode, INavigationState navigationState, ICameraSyncState cameraSyncState, IAutoQaPerformanceLogger autoQaPerformanceLogger)
            : base(owner, logger, autoQaPerformanceLogger)
        {
            _commandState = commandStateFactory(this).RequiresApiCaptureState(true);
            _commandState.CommandStateChanged += OnSetAvailability;
            _mode = mode;
            _navigationState = navigationState;
            // Only changes to ActiveMode and IsModeLocked on the navigation state, and to
            // SyncHostAppToEltador on camera sync, trigger a recompute.
            PropertyChangedWeakEventManager.AddHandler(navigationState, OnSetAvailability, this, nameof(INavigationState.ActiveMode), nameof(INavigationState.IsModeLocked));
            _cameraSyncState = cameraSyncState;
            PropertyChangedWeakEventManager.AddHandler(cameraSyncState, OnSetAvailability, this, nameof(ICameraSyncState.SyncHostAppToEltador));
            // Initial state is computed only after all three sources are stored, because
            // SetAvailability reads each of them.
            SetAvailability();
            switch (mode)
            {
                case EltadorAPI.MovementMode.Fly:
                    Title = Miscellaneous.Navigation_FlyMode_Name;
                    break;
                case EltadorAPI.MovementMode.Walk:
                    Title = Miscellaneous.Navigation_WalkMode_Name;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }
        }

        private void OnSetAvailability(object sender, EventArgs e)
        {
            SetAvailability();
        }

        private void SetAvailability()
        {
            IsActive = _navigationState.ActiveMode == _mode;
            // Enabled requires the shared command state to allow it, no mode lock, and no
            // host-to-Eltador camera sync; unlike IsActive, it ignores which mode is current.
            IsEnabled = _commandState.IsEnabled && !_navigationState.IsModeLocked && !_cameraSyncState.SyncHostAppToEltador;
        }

        protected override Task OnExecuteAsync(object parameter)
        {
            _navigationState.ActiveMode = _mode;
            return Task.CompletedTask;
        }

        public override string ToString()
        {
            return $"{GetType().Name}{_mode}";
        }
    }
}
