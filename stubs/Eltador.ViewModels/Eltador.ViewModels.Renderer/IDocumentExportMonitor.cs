// Stand-in for the maker's view-model library: reports documents whose export failed.
using Eltador.Cad.Documents;

namespace Eltador.ViewModels.Renderer;

public interface IDocumentExportMonitor
{
    event EventHandler<DocumentExportErrorEventArgs>? DocumentExportError;

    void RegisterDocumentExport(ICadDocument document, Task exportTask);
}
