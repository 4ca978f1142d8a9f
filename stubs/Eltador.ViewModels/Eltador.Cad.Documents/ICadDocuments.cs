// Stand-in for the CAD link library: the host's open documents and their changes.
namespace Eltador.Cad.Documents;

public interface ICadDocuments
{
    event EventHandler<DocumentOpenedEventArgs>? DocumentOpened;
    event EventHandler<DocumentClosedEventArgs>? DocumentClosed;
    event EventHandler<DocumentAccessChangedEventArgs>? DocumentAccessChanged;
    event EventHandler? DocumentRenamed;
    event EventHandler<ActiveDocumentChangedEventArgs>? ActiveDocumentChanged;

    ICadDocument? ActiveDocument { get; }

    ICadDocument[] GetAllDocuments();
}
