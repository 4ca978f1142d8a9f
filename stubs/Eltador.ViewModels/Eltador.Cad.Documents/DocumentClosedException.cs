// Stand-in for the CAD link library: the document was closed in the CAD host.
namespace Eltador.Cad.Documents;

public class DocumentClosedException(ICadDocument? document) : Exception("The document has been closed.")
{
    public ICadDocument? Document { get; } = document;
}
