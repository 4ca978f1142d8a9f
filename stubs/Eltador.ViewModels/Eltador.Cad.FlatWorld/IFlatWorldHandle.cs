// Stand-in for the CAD link library: the flattened geometry the host exported for one view, released on disposal.
namespace Eltador.Cad.FlatWorld;

public interface IFlatWorldHandle : IDisposable;
