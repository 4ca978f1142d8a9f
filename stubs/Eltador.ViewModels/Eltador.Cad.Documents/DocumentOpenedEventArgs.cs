// Stand-in for the CAD link library: a document was opened.
namespace Eltador.Cad.Documents;

public class DocumentOpenedEventArgs(ICadDocument document) : EventArgs
{
    public ICadDocument Document { get; } = document;
}
