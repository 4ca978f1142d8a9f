/*
 * Binds a UI command to one GuiMode held by IApplicationState: the constructor fixes the mode and
 * subscribes to the state's mode and availability events, and both handlers recompute IsActive and
 * IsEnabled with the same rule. Executing asks the state to enter the mode; execution does not set
 * IsActive itself, which changes only when GuiModeChanged reports a new mode.
 */
using System;
using Avalonia;
using Avalonia.Platform.Storage;
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using System.Threading.Tasks;
using Eltador.AvaloniaTheme;

namespace Eltador.RendererHost.Commands
{
    /// <summary>
    /// Command for changing the application's UI mode
    /// </summary>
    public class ChangeApplicationModeCommand : EltadorUiCommand
    {
        private readonly IApplicationState _applicationState;

        public GuiMode Mode { get; }

        /// <summary>
        /// Gives each mode its own observer name, e.g. a Mode of Impact yields
        /// "EnterImpactModeCommand".
        /// </summary>
        protected override string CommandObserverNameOverride => $"Enter{Mode}ModeCommand";

        /// <summary>
        /// Constructor
        /// </summary>
        public ChangeApplicationModeCommand(GuiMode mode, Visual owner, IApplicationState applicationState, IAutoQaPerformanceLogger autoQaPerformanceLogger, ILogger logger)
            : base(owner, logger, autoQaPerformanceLogger)
        {
            Mode = mode;
            switch (Mode)
            {
                case GuiMode.RealityCapture:
                    // RealityCapture is rejected before any event subscription is made, so no
                    // handler is attached for a command that never finishes construction.
                    throw new NotSupportedException();
                default:
                    Title = GuiModeTextConverter.GetModeLabel(mode);
                    break;
            }
            _applicationState = applicationState;
            _applicationState.GuiModeAvailabilityChanged += WeakEventHandler.Build<GuiModeAvailabilityChangedEventArgs>(
                OnGuiModeAvailabilityChanged, 
                this,
                h => _applicationState.GuiModeAvailabilityChanged -= h);
            _applicationState.GuiModeChanged += WeakEventHandler.Build<GuiModeChangedEventArgs>(
                OnGuiModeChanged,
                this,
                h => _applicationState.GuiModeChanged -= h);
            IsActive = _applicationState.GuiMode == Mode;
            // An active mode stays enabled even if CanEnterGuiMode returns false for it; otherwise
            // enabling depends only on whether the mode can be entered.
            IsEnabled = IsActive || _applicationState.CanEnterGuiMode(Mode);
        }

        private void OnGuiModeAvailabilityChanged(object sender, GuiModeAvailabilityChangedEventArgs e)
        {
            // Availability events for other modes are ignored, and IsActive is not recomputed
            // here.
            if (e.Mode == Mode)
                IsEnabled = IsActive || _applicationState.CanEnterGuiMode(Mode);
        }

        private void OnGuiModeChanged(object sender, GuiModeChangedEventArgs e)
        {
            IsActive = e.NewMode == Mode;
            IsEnabled = IsActive || _applicationState.CanEnterGuiMode(Mode);
        }

        protected override Task OnExecuteAsync(object parameter)
        {
            return _applicationState.TryEnterGuiModeAsync(Mode);
        }
    }
}
