// Stand-in for the CAD link library: the host's active document changed.
namespace Eltador.Cad.Documents;

public class ActiveDocumentChangedEventArgs(ICadDocument? document) : EventArgs
{
    public ICadDocument? Document { get; } = document;
}
