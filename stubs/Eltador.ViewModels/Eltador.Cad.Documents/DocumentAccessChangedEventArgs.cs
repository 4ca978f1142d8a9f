// Stand-in for the CAD link library: documents that became accessible or inaccessible.
namespace Eltador.Cad.Documents;

public class DocumentAccessChangedEventArgs(IReadOnlyList<ICadDocument> documents) : EventArgs
{
    public IReadOnlyList<ICadDocument> Documents { get; } = documents;
}
