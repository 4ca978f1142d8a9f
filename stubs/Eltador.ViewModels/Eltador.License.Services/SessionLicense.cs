// Stand-in for the licence library: the licence a session was granted.
namespace Eltador.License.Services;

public record SessionLicense(LicenseType Type);
