// Stand-in for the maker's view-model library: a document's export failed.
using Eltador.Cad.Documents;

namespace Eltador.ViewModels.Renderer;

public class DocumentExportErrorEventArgs(ICadDocument document, Exception exception) : EventArgs
{
    public ICadDocument Document { get; } = document;

    public Exception Exception { get; } = exception;
}
