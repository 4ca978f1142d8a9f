// Stand-in for the CAD link library: one BIM element of the host's model.
namespace Eltador.Cad.Bim;

public interface IBimElement
{
    string Id { get; }
    string Name { get; }
}
