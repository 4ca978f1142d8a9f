/*
 * Toggles the mini-map while keeping the command's enabled, active and tooltip state in step with
 * the command state, the mini-map state and the camera projection. Switching to orthographic mode
 * while the mini-map is on turns it off and remembers that, so it is turned back on when the
 * projection changes again.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Eltador.License;
using Eltador.Localization;
using Eltador.RendererHost.RendererState;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.ViewModels.Renderer;

namespace Eltador.RendererHost.Commands;

public sealed class MiniMapCommand : EltadorUiCommand
{
	private readonly ICommandState _commandState;

	private readonly MiniMapState _miniMapState;

	private readonly IEltadorCameraProjectionState _cameraProjectionState;

	/// <summary>
	/// Set to true only when orthographic mode turned the map off, and reset to null once the map
	/// is restored, so a map the user hid is not reopened.
	/// </summary>
	private bool? _reactivateMiniMap;

	public MiniMapCommand(Visual owner, ILogger logger, Func<IEltadorUiCommand, ICommandState> commandStateFactory, MiniMapState miniMapState, IEltadorCameraProjectionState cameraProjectionState, IAutoQaPerformanceLogger autoQaPerformanceLogger)
		: base(owner, logger, autoQaPerformanceLogger)
	{
		// The command state requires the API capture state and locks the command in VR; its
		// changes rerun SetAvailability.
		_commandState = commandStateFactory(this).RequiresApiCaptureState(requiresApiCaptureState: true).IsLockedInVR(isLockedInVR: true);
		_commandState.CommandStateChanged += OnSetAvailability;
		_miniMapState = miniMapState;
		_cameraProjectionState = cameraProjectionState;
		base.Title = global::Eltador.Localization.Commands.ToggleMinimap_Title + " [M]";
		SetAvailability();
		// Only these two properties are observed: IsMiniMapActive reruns SetAvailability, while
		// IsInOrthographicMode goes through OnProjectionStateChanged.
		PropertyChangedWeakEventManager.AddHandler(_miniMapState, OnSetAvailability, this, nameof(MiniMapState.IsMiniMapActive));
		PropertyChangedWeakEventManager.AddHandler(_cameraProjectionState, OnProjectionStateChanged, this, nameof(IEltadorCameraProjectionState.IsInOrthographicMode));
	}

	private void OnProjectionStateChanged(object sender, EventArgs e)
	{
		// Example: map on, switch to ortho, the flag becomes true and the map turns off; switch
		// back, the flag is true, so it is cleared and the map turns on. Every other change only
		// recomputes availability.
		if (_cameraProjectionState.IsInOrthographicMode && _miniMapState.IsMiniMapActive)
		{
			_reactivateMiniMap = true;
			_miniMapState.IsMiniMapActive = false;
		}
		else if (_reactivateMiniMap == true)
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
		// Ortho mode disables the command whatever the command state says, and IsActive needs both
		// the map on and the command enabled, so a disabled button never shows as active.
		base.IsEnabled = _commandState.IsEnabled && !_cameraProjectionState.IsInOrthographicMode;
		base.IsActive = _miniMapState.IsMiniMapActive && base.IsEnabled;
		base.ToolTip = _commandState.ToolTip ?? global::Eltador.Localization.Commands.ToggleMinimap_HelpText;
		// Applied last so the ortho text replaces both the command-state tooltip and the default
		// help text.
		if (_cameraProjectionState.IsInOrthographicMode)
		{
			base.ToolTip = global::Eltador.Localization.Commands.CommandLockedInOrtho_HelpText;
		}
	}

	protected override Task OnExecuteAsync(object parameter)
	{
		// Only flips the shared state; the button follows through the IsMiniMapActive change
		// handler registered in the constructor.
		_miniMapState.IsMiniMapActive = !_miniMapState.IsMiniMapActive;
		return Task.CompletedTask;
	}
}
