/*
 * Switches the user from the renderer to the companion live-link tool. If the tool is not
 * installed, a dialog is shown and the command stops. Otherwise the GUI mode is reset, the user
 * confirms in a modal dialog, and only after confirmation is the live-link window opened and the
 * main window closed. Each early return ends the command without raising an error.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Autofac;
using Chaos.Envision.Services;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.ViewModels.Renderer;
using Eltador;
using Eltador.Localization;
using Eltador.Views;
using Eltador.Views.Envision;

namespace Eltador.RendererHost.Commands;

using Commands = Eltador.Localization.Commands;

/// <summary>
/// Defines a command to switch to Envision's Live Link and start Envision.
/// </summary>
public class EnvisionLiveLinkCommand : EltadorUiCommand
{
    private readonly SingleInstanceWindowManager<EnvisionLiveLinkWindow> _liveLinkWindow;
    private readonly IEnvisionIntegrationService _envisionIntegrationService;
    private readonly IApplicationState _applicationState;
    private readonly Func<EnvisionNotInstalledDialog> _notInstalledDialogFactory;
    private readonly Func<OpenEnvisionDialog> _openEnvisionDialogFactory;

    public EnvisionLiveLinkCommand(Visual owner, ILogger logger, IAutoQaPerformanceLogger autoQaPerformanceLogger, IEnvisionIntegrationService envisionIntegrationService, IApplicationState applicationState, Func<EnvisionNotInstalledDialog> notInstalledDialogFactory, Func<OpenEnvisionDialog> openEnvisionDialogFactory, SingleInstanceWindowManager<EnvisionLiveLinkWindow> liveLinkWindow) : base(owner, logger, autoQaPerformanceLogger)
    {
        _envisionIntegrationService = envisionIntegrationService;
        _applicationState = applicationState;
        _notInstalledDialogFactory = notInstalledDialogFactory;
        _openEnvisionDialogFactory = openEnvisionDialogFactory;
        _liveLinkWindow = liveLinkWindow;

        Title = Commands.EnvisionLiveLink_Title;
        ToolTip = Commands.EnvisionLiveLink_HelpText;

        Tag = Miscellaneous.Beta_Text;
    }

    protected override async Task OnExecuteAsync(object parameter)
    {
        // This check comes first, so neither the mode reset nor the confirmation dialog runs when
        // the tool is missing.
        if (!_envisionIntegrationService.IsEnvisionInstalled())
        {
            var notInstalledWindow = _notInstalledDialogFactory();

            await notInstalledWindow.ShowDialog(Window);

            return;
        }

        // A false result stops the command and leaves the current windows unchanged.
        if (!await _applicationState.ResetGuiModeAsync())
        {
            return;
        }

        // Each run gets a new dialog from the factory; SwitchToEnvision is read only after the
        // modal dialog has closed.
        var openEnvisionWindow = _openEnvisionDialogFactory();

        await openEnvisionWindow.ShowDialog(Window);

        if (!openEnvisionWindow.SwitchToEnvision)
        {
            return;
        }

        // Nothing happens when EltadorRendererApp.Current is null.
        if (EltadorRendererApp.Current is { } app)
        {
            // The window is requested without awaiting, with StartAsync passed as a callback, so
            // the main window closes right after the request rather than after startup finishes.
            _liveLinkWindow.ShowAsync(null, w => w.StartAsync(), null);

            app.MainWindow?.Close();
        }
    }
}
