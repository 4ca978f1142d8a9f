/*
 * Opens the renderer window settings as one non-modal window owned by the main window. The first
 * run creates and shows it, and later runs bring the existing window forward. IsActive stays true
 * while the window exists. It returns to false when the window's Closed handler clears the
 * reference, so the next run builds a fresh window.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.Views.Settings.RendererWindow;
using Eltador.Commands;
using Eltador.Localization;
using Eltador.ViewModels.Renderer;

namespace Eltador.RendererHost.Commands;

using Commands = Eltador.Localization.Commands;

public sealed class OpenEltadorWindowSettingsCommand : EltadorUiCommand
{
    private readonly ICommandState _commandState;
    private readonly Func<EltadorWindowSettings> _windowFactory;

    /// <summary>
    /// This is null when no settings window is open; it is set only in OnExecuteAsync and cleared
    /// on close.
    /// </summary>
    private EltadorWindowSettings _eltadorWindowSettings;

    public OpenEltadorWindowSettingsCommand(Visual owner, ILogger logger,
        Func<IEltadorUiCommand, ICommandState> commandStateFactory,
        Func<EltadorWindowSettings> windowFactory,
        IAutoQaPerformanceLogger autoQaPerformanceLogger) : base(owner, logger, autoQaPerformanceLogger)
    {
        // The command state disables the command in PaperModelCustomization mode and can supply
        // the tooltip.
        _commandState = commandStateFactory(this)
            .RequiresApiCaptureState()
            .IsLockedInGuiModes(GuiMode.PaperModelCustomization);
        _commandState.CommandStateChanged += OnSetAvailability;

        _windowFactory = windowFactory;

        Title = RendererWindowSettings.Window_Title;
        SetAvailability();
    }

    private void OnSetAvailability(object sender, EventArgs e)
    {
        SetAvailability();
    }

    private void SetAvailability()
    {
        IsEnabled = _commandState.IsEnabled;
        ToolTip = _commandState.ToolTip ?? Commands.EltadorWindowSettings_HelpText;
    }

    protected override async Task OnExecuteAsync(object parameter)
    {
        // This is set before the branch, so both paths mark the command active.
        IsActive = true;

        if (_eltadorWindowSettings is null)
        {
            _eltadorWindowSettings = _windowFactory();
            _eltadorWindowSettings.Closed += OnЕnscapeWindowSettingsClosed;
            _eltadorWindowSettings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Show, not ShowDialog, returns immediately and leaves the main window usable.
            _eltadorWindowSettings.Show(Window);
        }
        else
        {
            await _eltadorWindowSettings.ActivateAndRestoreAsync();
        }
    }

    private void OnЕnscapeWindowSettingsClosed(object sender, EventArgs e)
    {
        // Unsubscribing before dropping the reference means the closed window no longer holds this
        // command through its event.
        _eltadorWindowSettings.Closed -= OnЕnscapeWindowSettingsClosed;
        _eltadorWindowSettings = null;

        IsActive = false;
    }
}
