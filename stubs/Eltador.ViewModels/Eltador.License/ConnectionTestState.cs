// Stand-in for the licence library: the outcome of a licence-server connection test.
namespace Eltador.License;

public enum ConnectionTestState
{
    Untested,
    Success,
    Error,
}
