// Stand-in for the CAD link library: the host's licence buttons (store, user area).
namespace Eltador.Cad;

public interface ICadLicense
{
    event EventHandler<AsyncEventArgs>? OpenEltadorStoreRequested;
    event EventHandler<AsyncEventArgs>? OpenUserAreaRequested;
}
