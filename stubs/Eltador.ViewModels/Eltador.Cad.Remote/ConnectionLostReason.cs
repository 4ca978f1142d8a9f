// Stand-in for the CAD link library: why the connection to the CAD plug-in ended.
namespace Eltador.Cad.Remote;

public enum ConnectionLostReason
{
    ClosedByCad,
    Error,
}
