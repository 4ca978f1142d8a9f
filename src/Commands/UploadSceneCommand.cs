/*
 * Opens the scene upload dialog for an authenticated user and keeps the command disabled while
 * that dialog is open. OnExecuteAsync checks state and authentication, then
 * ExportAndUploadSceneAsync resolves a new dialog, records it in _sceneUploadDialog and shows it
 * modally. OnSceneUploadDialogClosed clears the field and re-enables the command. Capture
 * conflicts and other failures become command errors, while cancellation is rethrown.
 */
using Autofac;
using Avalonia;
using Avalonia.Controls;
using Eltador.Commands;
using Eltador.Accounts.Services;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels;
using Eltador.Views.CloudCollaboration;
using log4net;

namespace Eltador.RendererHost.Commands;

using Commands = global::Eltador.Localization.Commands;

public sealed class UploadSceneCommand : AuthenticatedEltadorUiCommand
{
    private readonly ICommandState _commandState;
    private readonly ILifetimeScope _lifetimeScope;
    /// <summary>
    /// Set when a dialog is resolved and cleared when it closes; SetAvailability keeps the command
    /// disabled while it is set.
    /// </summary>
    private SceneUploadDialog? _sceneUploadDialog;

    public UploadSceneCommand(
        Visual owner,
        ILogger logger,
        Func<IEltadorUiCommand, ICommandState> commandStateFactory,
        IAutoQaPerformanceLogger autoQaPerformanceLogger,
        IChaosAccountManager accountManager,
        ILifetimeScope lifetimeScope)
        : base(owner, logger, autoQaPerformanceLogger, accountManager)
    {
        _commandState = commandStateFactory(this)
            .RequiresRenderer()
            .RequiresApiCaptureState()
            .RequiresRendererDocument()
            .IsLockedInGuiModes(GuiMode.Vr)
            .IsLockedWhileEditingSiteContext()
            .IsLockedDuringWorldUpdate()
            .IsLockedInArtisticMode();
        _commandState.CommandStateChanged += OnSetAvailability;
        _lifetimeScope = lifetimeScope;

        Title = Commands.UploadScene_Title;
        ToolTip = Commands.UploadScene_HelpText;
        SetAvailability();
    }

    protected override async Task OnExecuteAsync(object parameter)
    {
        // Throws CommandExecutionException
        _commandState.VerifyCanExecute();

        // If authentication does not succeed, the command ends without an error.
        if (!await EnsureAuthenticatedAsync())
        {
            return;
        }

        try
        {
            await ExportAndUploadSceneAsync();
        }
        catch (CaptureStateCouldNotOccupyException e)
        {
            string message = string.Format(Commands.Shared_Error_CaptureInProgress_Body, Commands.UploadScene_Title, e.Message);
            throw new CommandExecutionException(nameof(UploadSceneCommand), message, e);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            throw new CommandExecutionException(nameof(UploadSceneCommand), e.Message, e);
        }
    }

    private async Task ExportAndUploadSceneAsync()
    {
        // A new dialog is resolved from the scope on each execution.
        _sceneUploadDialog = _lifetimeScope.Resolve<SceneUploadDialog>();
        // Runs after the field is set, so the command is disabled before the dialog appears.
        SetAvailability();
        _sceneUploadDialog.Closed += OnSceneUploadDialogClosed;

#pragma warning disable Avalonia1001
        // Waits until the modal dialog, owned by the command's window, is closed.
        await _sceneUploadDialog.ShowDialog(Window);
#pragma warning restore Avalonia1001
    }

    private void OnSceneUploadDialogClosed(object sender, EventArgs e)
    {
        // Unsubscribes before dropping the reference, then re-evaluates availability so the
        // command can be used again.
        _sceneUploadDialog!.Closed -= OnSceneUploadDialogClosed;
        _sceneUploadDialog = null;
        SetAvailability();
    }

    private void OnSetAvailability(object sender, EventArgs eventArgs)
    {
        SetAvailability();
    }

    private void SetAvailability()
    {
        IsEnabled = _commandState.IsEnabled && _sceneUploadDialog is null;
        ToolTip = _commandState.ToolTip ?? Commands.UploadScene_HelpText;
    }
}
