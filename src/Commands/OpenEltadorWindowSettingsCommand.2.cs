/*
 * Opens the renderer window settings as a single non-modal window owned by the command's window.
 * The first run creates it through the factory and shows it centered on the owner, while later
 * runs only restore and activate the existing instance. Its Closed event drops the reference and
 * clears IsActive, so the next run creates a fresh window.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Eltador.AvaloniaTheme;
using Eltador.License;
using Eltador.Localization;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.Views.Settings.RendererWindow;

namespace Eltador.RendererHost.Commands;

public sealed class OpenEltadorWindowSettingsCommand : EltadorUiCommand
{
	private readonly ICommandState _commandState;

	private readonly Func<EltadorWindowSettings> _windowFactory;

	private EltadorWindowSettings? _eltadorWindowSettings;

	public OpenEltadorWindowSettingsCommand(Visual owner, ILogger logger, Func<IEltadorUiCommand, ICommandState> commandStateFactory, Func<EltadorWindowSettings> windowFactory, IAutoQaPerformanceLogger autoQaPerformanceLogger)
		: base(owner, logger, autoQaPerformanceLogger)
	{
		// Requires the API capture state and locks the command while in Customization mode.
		_commandState = commandStateFactory(this).RequiresApiCaptureState(check: true).IsLockedInGuiModes(GuiMode.Customization);
		_commandState.CommandStateChanged += OnSetAvailability;
		_windowFactory = windowFactory;
		base.Title = RendererWindowSettings.Window_Title;
		SetAvailability();
	}

	private void OnSetAvailability(object? sender, EventArgs e)
	{
		SetAvailability();
	}

	private void SetAvailability()
	{
		base.IsEnabled = _commandState.IsEnabled;
		base.ToolTip = _commandState.ToolTip ?? global::Eltador.Localization.Commands.EltadorWindowSettings_HelpText;
	}

	protected override Task OnExecuteAsync(object parameter)
	{
		// Set on every run, so the button shows active whether a window is created or an existing
		// one is only restored.
		base.IsActive = true;
		if (_eltadorWindowSettings == null)
		{
			_eltadorWindowSettings = _windowFactory();
			_eltadorWindowSettings.Closed += OnEltadorWindowSettingsClosed;
			_eltadorWindowSettings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			_eltadorWindowSettings.Show(base.Window);
		}
		else
		{
			_eltadorWindowSettings.ActivateAndRestore();
		}
		return Task.CompletedTask;
	}

	private void OnEltadorWindowSettingsClosed(object? sender, EventArgs e)
	{
		// Unsubscribing before dropping the reference stops the closed window from keeping a
		// reference to this command.
		_eltadorWindowSettings.Closed -= OnEltadorWindowSettingsClosed;
		_eltadorWindowSettings = null;
		base.IsActive = false;
	}
}
