/*
 * Watches export tasks and, only when one faults, raises DocumentExportError with the document and
 * the first inner exception of the flattened fault, or logs the fault when no handler is attached.
 */
using Eltador.Cad.Documents;
using Eltador.ViewModels.Renderer;

namespace Eltador.RendererHost;

public class DocumentExportMonitor : IDocumentExportMonitor
{
    private readonly ILogger _logger;

    public DocumentExportMonitor(ILogger logger)
    {
        _logger = logger;
    }

    public event EventHandler<DocumentExportErrorEventArgs>? DocumentExportError;

    public void RegisterDocumentExport(ICadDocument document, Task exportTask)
    {
        exportTask.ContinueWith(
            t =>
            {
                if (DocumentExportError is {} handler)
                {
                    // Flatten unwraps nested AggregateExceptions, so a fault that is wrapped twice
                    // still reports its innermost first exception; the whole aggregate is the
                    // fallback.
                    handler(this, new DocumentExportErrorEventArgs(document, t.Exception.Flatten().InnerExceptions.FirstOrDefault() ?? t.Exception));
                }
                else
                {
                    _logger.LogException(t.Exception, "Unobserved export error");
                }
            },
            TaskContinuationOptions.OnlyOnFaulted
        );
    }
}
