/*
 * Lets the user pick a file and saves a renderer screenshot there, showing progress in the
 * renderer overlay. Availability comes from the chained command state, and SetAvailability also
 * pushes it to the current rendering session as a capture state. OnExecuteAsync asks for the file
 * name first and only then shows the overlay and runs the capture. Cancellation passes through
 * unchanged, and other failures become command errors.
 */
using Avalonia;
using Avalonia.Controls;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Commands;
using Eltador.Progress;
using Eltador.License;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.ViewModels.Renderer;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.RendererApi.EltadorAPI;
using Eltador.Screenshot;
using log4net;
using Eltador.Localization;

namespace Eltador.RendererHost.Commands;

using Commands = global::Eltador.Localization.Commands;

public sealed class TakeScreenshotCommand : EltadorUiCommand
{
    private readonly ICommandState _commandState;
    private readonly Func<IProgressInfo> _progressInfoFactory;
    private readonly IRendererProgressOverlay _progressOverlay;
    private readonly ICadDocuments _documents;
    private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
    private readonly IScreenshotExecutor _screenshotExecutor;
    private readonly TryGetRenderingSession _getRenderingSession;

    public TakeScreenshotCommand(
        Visual owner,
        ILogger logger,
        Func<IEltadorUiCommand, ICommandState> commandStateFactory,
        IRendererActiveDocumentObserver rendererActiveDocumentObserver,
        Func<IProgressInfo> progressInfoFactory,
        IRendererProgressOverlay progressOverlay,
        ICadDocuments documents,
        IScreenshotExecutor screenshotExecutor,
        TryGetRenderingSession getRenderingSession,
        IAutoQaPerformanceLogger autoQaPerformanceLogger)
        : base(owner, logger, autoQaPerformanceLogger)
    {
        // Each change to these conditions re-runs SetAvailability through the handler subscribed
        // below.
        _commandState = commandStateFactory(this)
            .RequiresRenderer()
            .RequiresApiCaptureState()
            .RequiresLicense(licenseLogic => licenseLogic.IsFeatureScreenshotAvailable)
            .IsLockedInGuiModes(GuiMode.Vr)
            .IsLockedInVR()
            .IsLockedWhileEditingSiteContext();

        _commandState.CommandStateChanged += OnSetAvailability;
        _progressInfoFactory = progressInfoFactory;
        _progressOverlay = progressOverlay;
        _documents = documents;
        _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
        _screenshotExecutor = screenshotExecutor;
        _getRenderingSession = getRenderingSession;

        Title = Commands.TakeScreenshot_Title;
        ToolTip = Commands.TakeScreenshot_HelpText;
        SetAvailability();
    }

    private void OnSetAvailability(object sender, EventArgs args)
    {
        SetAvailability();
    }

    private void SetAvailability()
    {
        IsEnabled = _commandState.IsEnabled;
        ToolTip = _commandState.ToolTip ?? Commands.TakeScreenshot_HelpText;
        // The session may be null, and then only the button changes. Otherwise capturing is
        // allowed while the command is enabled and reported as in progress while it is disabled.
        ICadRenderingSession? renderSession = _getRenderingSession();
        renderSession?.SetCaptureStateAsync(new CaptureState { CapturingAllowed = IsEnabled, IsCapturing = !IsEnabled });
    }

    protected override async Task OnExecuteAsync(object parameter)
    {
        // Throws CommandExecutionException
        _commandState.VerifyCanExecute();

        // The progress object and its cancellation source are created before the file dialog, so
        // the same token covers both the dialog and the capture.
        IProgressInfo progressInfo = _progressInfoFactory();
        var cts = new CancellationTokenSource();
        progressInfo.SetCancellationTokenSource(cts);

        // Zero or one open document gives the plain title; with more, the title names the active
        // renderer document.
        var progressTitle = _documents.GetAllDocuments().Length <= 1
            ? Commands.TakeScreenshot_Progress_SingleDocument_Title
            : string.Format(Commands.TakeScreenshot_Progress_MultiDocument_Title, _rendererActiveDocumentObserver.Source.Name);

        try
        {
            var filePath = await _screenshotExecutor.TryGetFileNameAsync(Window, cts.Token);
            // A null or empty name means no file was chosen. The command returns without showing
            // the overlay, and finally still completes progress and disposes the source.
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            _progressOverlay.ShowProgress(progressInfo);
            // The executor reports a fraction, which is truncated to a percent, so 0.426 becomes
            // 42.
            await _screenshotExecutor.TakeScreenshotAsync(filePath, progress => progressInfo.SetProgress((int)(progress * 100), progressTitle), cts.Token);
        }
        catch (CaptureStateCouldNotOccupyException e)
        {
            // A capture already running elsewhere becomes a user-facing error that names this
            // command.
            throw new CommandExecutionException(nameof(TakeScreenshotCommand), string.Format(Commands.Shared_Error_CaptureInProgress_Body, Commands.TakeScreenshot_Title, e.Message), e);
        }
        catch (OperationCanceledException)
        {
            // Rethrown ahead of the general catch so that cancellation is not turned into an error
            // message.
            throw;
        }
        catch (Exception e)
        {
            throw new CommandExecutionException(nameof(TakeScreenshotCommand), e.Message, e);
        }
        finally
        {
            progressInfo.Complete();
            cts.Dispose();
        }
    }
}
