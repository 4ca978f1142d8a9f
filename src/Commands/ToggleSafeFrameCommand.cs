/*
 * Shows or hides the safe frame. The command's active state mirrors SafeFrameManager, and its
 * availability depends on the command state and the screenshot resolution setting. SetAvailability
 * runs at construction and again when the command state, the safe-frame flag or the resolution
 * setting changes.
 */
using Avalonia;
using Avalonia.Controls;
using Eltador.Commands;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.Screenshot;
using Eltador.ViewModels.AutoQaPerformance;
using log4net;

namespace Eltador.RendererHost.Commands;

using Commands = global::Eltador.Localization.Commands;

public sealed class ToggleSafeFrameCommand : EltadorUiCommand
{
    private readonly ICommandState _commandState;
    private readonly SafeFrameManager _safeFrameManager;
    private readonly ISetting<ScreenshotResolution> _screenshotResolutionSetting;

    public ToggleSafeFrameCommand(
        Visual owner,
        ILogger logger,
        Func<IEltadorUiCommand, ICommandState> commandStateFactory,
        SafeFrameManager safeFrameManager,
        SettingsDataProvider settingsProvider,
        IAutoQaPerformanceLogger autoQaPerformanceLogger)
        : base(owner, logger, autoQaPerformanceLogger)
    {
        _commandState = commandStateFactory(this)
            .RequiresApiCaptureState()
            .IsLockedInVR();
        _commandState.CommandStateChanged += OnSetAvailability;
        _safeFrameManager = safeFrameManager;
        // The setting object comes from the settings data current at construction, and its later
        // changes arrive through the weak handler below.
        _screenshotResolutionSetting = settingsProvider.CurrentSettingsData.GetSetting<ScreenshotResolution>();

        Title = Commands.ToggleSafeFrame_Title;

        // The state is set once here and updates again when one of these events or a
        // command-state change fires.
        PropertyChangedWeakEventManager.AddHandler(_safeFrameManager, OnSetAvailability, this, nameof(SafeFrameManager.IsSafeFrameActive));
        PropertyChangedWeakEventManager.AddHandler(_screenshotResolutionSetting, OnSetAvailability, this);
        SetAvailability();
    }

    private void SetAvailability()
    {
        IsActive = _safeFrameManager.IsSafeFrameActive;
        // Full-window resolution disables the command even when the command state would allow it.
        IsEnabled = _commandState.IsEnabled && _screenshotResolutionSetting.Value.Value != BasicTypes.ScreenshotResolution.FullWindow;

        ToolTip = _commandState.ToolTip ?? Commands.ToggleSafeFrame_HelpText;

        // Checked after the fallback, so the full-window message replaces any command-state
        // tooltip.
        if (_screenshotResolutionSetting.Value.Value == BasicTypes.ScreenshotResolution.FullWindow)
        {
            ToolTip = Commands.CommandLockedForWindowResolution_HelpText;
        }
    }

    private void OnSetAvailability(object sender, EventArgs e)
    {
        SetAvailability();
    }

    private void HmdState_OnStateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        _safeFrameManager.HideSafeFrame();
        SetAvailability();
    }

    protected override Task OnExecuteAsync(object parameter)
    {
        // IsActive mirrors IsSafeFrameActive, so each execution flips the frame, and the
        // property-change handler then updates IsActive.
        if (IsActive)
        {
            _safeFrameManager.HideSafeFrame();
        }
        else
        {
            _safeFrameManager.ShowSafeFrame();
        }

        return Task.CompletedTask;
    }
}
