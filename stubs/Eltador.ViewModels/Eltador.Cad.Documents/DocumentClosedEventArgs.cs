// Stand-in for the CAD link library: a document was closed.
namespace Eltador.Cad.Documents;

public class DocumentClosedEventArgs(ICadDocument document) : EventArgs
{
    public ICadDocument Document { get; } = document;
}
