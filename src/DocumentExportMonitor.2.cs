/*
 * Watches export tasks and, when one faults, raises DocumentExportError with the document and the
 * first flattened inner exception, or logs the exception if nothing is subscribed.
 */
using Eltador.Cad.Documents;
using Eltador.ViewModels.Renderer;

namespace Eltador.RendererHost;

public class DocumentExportMonitor : IDocumentExportMonitor
{
    private readonly ILogger _logger;

    public event EventHandler<DocumentExportErrorEventArgs>? DocumentExportError;

    public DocumentExportMonitor(ILogger logger)
    {
        _logger = logger;
    }

    public void RegisterDocumentExport(ICadDocument document, Task exportTask)
    {
        exportTask.ContinueWith(t =>
        {
            // The delegate is read once so the null check and the call use the same subscribers
            // even if they change in between.
            var handlers = DocumentExportError;
            if (handlers is not null)
            {
                handlers(this, new DocumentExportErrorEventArgs(document,
                    t.Exception.Flatten().InnerExceptions.FirstOrDefault() ?? t.Exception));
            }
            else
            {
                _logger.LogException(t.Exception, "Unobserved export error");
            }
        }, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.OnlyOnFaulted);
    }
}
