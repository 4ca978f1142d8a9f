/*
 * Takes a screenshot of the current viewport into a temporary file and stores it in that
 * viewport's document under the view's name, with cancellable progress in the renderer overlay. No
 * failure is caught here: each one reaches the caller after finally has completed progress and
 * disposed the cancellation source.
 */
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Commands;
using Eltador.Integration;
using Eltador.Progress;
using Eltador.Renderer;
using Eltador.RendererApi.EltadorAPI;
using Eltador.Screenshot;

namespace Eltador.RendererHost.Commands;

using Commands = global::Eltador.Localization.Commands;

public sealed class TakeScreenshotIntoDocumentCommand
{
    private readonly ICadStoredRenderings _storedRenderings;
    private readonly Func<IProgressInfo> _progressInfoFactory;
    private readonly IScreenshotExecutor _screenshotExecutor;
    private readonly IViewportContextProvider _viewportContextProvider;
    private readonly ICadDocuments _documents;
    private readonly IRendererProgressOverlay _progressOverlay;

    public TakeScreenshotIntoDocumentCommand(
        ICadStoredRenderings storedRenderings,
        Func<IProgressInfo> progressInfoFactory,
        IScreenshotExecutor screenshotExecutor,
        IViewportContextProvider viewportContextProvider,
        ICadDocuments documents,
        IRendererProgressOverlay progressOverlay)
    {
        _storedRenderings = storedRenderings;
        _progressInfoFactory = progressInfoFactory;
        _screenshotExecutor = screenshotExecutor;
        _viewportContextProvider = viewportContextProvider;
        _documents = documents;
        _progressOverlay = progressOverlay;
    }

    public async Task TakeScreenshotAsync()
    {
        IProgressInfo? progressInfo = null;
        string progressTitle;
        ICadDocument document;
        var cts = new CancellationTokenSource();
        try
        {
            progressInfo = _progressInfoFactory();
            // Without a viewport context nothing is captured; the exception propagates after
            // progress is completed.
            var ctx = _viewportContextProvider.Context ?? throw new InvalidOperationException("No viewport context");
            // The document and view name are taken now, so the stored rendering goes to the
            // viewport that was current when the capture started.
            document = ctx.Document;
            var viewName = ctx.View.Name;
            // True when any document other than this one is open, and the progress title then
            // names this document.
            var hasMultipleDocuments = _documents.GetAllDocuments().Any(x => x != document);
            progressTitle = hasMultipleDocuments
                ? string.Format(Commands.TakeScreenshot_Progress_MultiDocument_Title, document.Name)
                : Commands.TakeScreenshot_Progress_SingleDocument_Title;
            progressInfo.SetProgress(0, progressTitle);
            // The overlay can cancel the capture through this source; nothing else in this method
            // cancels it.
            progressInfo.SetCancellationTokenSource(cts);
            _progressOverlay.ShowProgress(progressInfo);

            // Execute screenshot
            var filePath = await _screenshotExecutor.TakeScreenshotToTempFileAsync(
                progress => progressInfo.SetProgress((int)(progress * 100), progressTitle),
                cts.Token);

            await _storedRenderings.StoreScreenshotAsync(document, viewName, filePath);
            // Reported only after the screenshot has been stored.
            Eltador.Commands.CommandObserver.OnCommandExecuted(this);
        }
        finally
        {
            progressInfo?.Complete();
            cts.Dispose();
        }
    }
}
