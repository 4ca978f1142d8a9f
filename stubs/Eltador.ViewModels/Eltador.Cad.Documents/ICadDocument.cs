// Stand-in for the CAD link library: one document open in the host.
namespace Eltador.Cad.Documents;

public interface ICadDocument
{
    string Name { get; }
    bool IsAccessible { get; }
    bool SupportsEmbeddedData { get; }
}
