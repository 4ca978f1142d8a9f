// Stand-in for the CAD link library: a host material named in a CAD request.
using Eltador.Cad.Materials;

namespace Eltador.Cad.Remote;

internal sealed record CadMaterial(string Name) : ICadMaterial;
