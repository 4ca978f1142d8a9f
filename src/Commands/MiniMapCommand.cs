/*
 * Toggles the minimap and keeps the button in step with the command-state rules and the camera
 * projection. Availability is recomputed whenever the command state, the minimap state or the
 * orthographic flag changes. Entering orthographic mode turns an active minimap off and records
 * that, so it is turned back on when perspective returns.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Input;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.ViewModels.Renderer;
using Eltador.AvaloniaTheme;
using Eltador.Commands;
using Eltador.Localization;
using Eltador.RendererHost.RendererState;

namespace Eltador.RendererHost.Commands;

using Commands = Eltador.Localization.Commands;

public sealed class MiniMapCommand : EltadorUiCommand
{
    private readonly ICommandState _commandState;
    private readonly MiniMapState _miniMapState;
    private readonly IEltadorCameraProjectionState _cameraProjectionState;
    /// <summary>
    /// Null means nothing needs restoring; true means orthographic mode switched the minimap off.
    /// It is never set to false.
    /// </summary>
    private bool? _reactivateMiniMap;

    public MiniMapCommand(Visual owner, ILogger logger, Func<IEltadorUiCommand, ICommandState> commandStateFactory, MiniMapState miniMapState, IEltadorCameraProjectionState cameraProjectionState, IAutoQaPerformanceLogger autoQaPerformanceLogger) : base(owner, logger, autoQaPerformanceLogger)
    {
        _commandState = commandStateFactory(this)
            .RequiresApiCaptureState()
            .IsLockedInVR();
        // The command state's IsEnabled and ToolTip feed SetAvailability, so any change there
        // refreshes the button.
        _commandState.CommandStateChanged += OnSetAvailability;

        _miniMapState = miniMapState;
        _cameraProjectionState = cameraProjectionState;
        HotkeyName = PhysicalKeyToStringConverter.Convert(PhysicalKey.M);
        Title = Commands.ToggleMinimap_Title ?? "";

        // This runs once before subscribing, so the initial values are correct without waiting for
        // a change event.
        SetAvailability();
        // Setting IsMiniMapActive in OnProjectionStateChanged fires this handler, which is how the
        // first two branches there refresh availability.
        PropertyChangedWeakEventManager.AddHandler(_miniMapState, OnSetAvailability, this, nameof(MiniMapState.IsMiniMapActive));

        // Subscribe to camera projection state changes to disable/enable the minimap accordingly
        PropertyChangedWeakEventManager.AddHandler(_cameraProjectionState, OnProjectionStateChanged, this, nameof(IEltadorCameraProjectionState.IsInOrthographicMode));
    }

    /// <summary>
    /// Example: with the minimap on, switching to ortho sets the flag to true and turns the minimap
    /// off; switching back clears the flag and turns it on. If the minimap was already off on
    /// entering ortho, only availability is refreshed.
    /// </summary>
    private void OnProjectionStateChanged(object sender, EventArgs e)
    {
        // Disable the minimap while in orthographic mode, remember whether we should reactivate it once we switch back to perspective mode
        if (_cameraProjectionState.IsInOrthographicMode && _miniMapState.IsMiniMapActive)
        {
            _reactivateMiniMap = true;

            _miniMapState.IsMiniMapActive = false;
        }
        // Reactivate the minimap once we switched from orthographic back to perspective mode and the minimap should be reactivated
        else if (_reactivateMiniMap is true)
        {
            _reactivateMiniMap = null;

            _miniMapState.IsMiniMapActive = true;
        }
        else
        {
            SetAvailability();
        }
    }

    private void OnSetAvailability(object sender, EventArgs e)
    {
        SetAvailability();
    }

    private void SetAvailability()
    {
        // Orthographic mode disables the command even when the command state allows it. IsActive
        // uses the new IsEnabled, so a disabled command never shows as active.
        IsEnabled = _commandState.IsEnabled && !_cameraProjectionState.IsInOrthographicMode;
        IsActive = _miniMapState.IsMiniMapActive && IsEnabled;
        ToolTip = _commandState.ToolTip ?? Commands.ToggleMinimap_HelpText;

        // The orthographic tooltip overrides any tooltip from the command state.
        if (_cameraProjectionState.IsInOrthographicMode)
        {
            ToolTip = Commands.CommandLockedInOrtho_HelpText;
        }
    }

    protected override Task OnExecuteAsync(object parameter)
    {
        // Only the shared state is flipped here; IsActive follows through the property-change
        // subscription.
        _miniMapState.IsMiniMapActive = !_miniMapState.IsMiniMapActive;

        return Task.CompletedTask;
    }
}
