// Stand-in for the CAD link library: the CAD host cannot give access to the document.
namespace Eltador.Cad.Documents;

public class DocumentInaccessibleException(ICadDocument? document) : Exception("The document cannot be accessed.")
{
    public ICadDocument? Document { get; } = document;
}
