// Stand-in for the CAD link library: a BIM element as CAD sends it.
using Eltador.Cad.Bim;

namespace Eltador.Cad.Remote;

internal sealed record CadBimElement(string Id, string Name) : IBimElement;
