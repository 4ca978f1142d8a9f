// Stand-in for the maker's support library: the licence status the renderer shows (sent as its
// number).
namespace Eltador.Support;

public enum RendererLicenseStatus
{
    NORMAL,
    TRIAL,
    TRIAL_EXPIRED,
    LICENSE_EXPIRED,
    DEACTIVATED,
    NO_FLOATING_SLOT,
    SERVER_UNREACHABLE,
    GENERIC_ERROR,
}
