// Stand-in for the licence library: the licence a product session holds, and why it has none.
namespace Eltador.License.Services;

public interface ILicenseSession
{
    SessionLicense? License { get; }
    LicenseError Error { get; }
}
