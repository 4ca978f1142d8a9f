// Stand-in for the licence library: why a licence can't be used.
namespace Eltador.License;

public enum LicenseError
{
    NoError,
    NoSeatLeft,
    Expired,
    Deaktivated,
    Unconnected,
}
