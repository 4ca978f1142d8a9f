// Stand-in for the licence library: how long a caller waits for the licensing service.
namespace Eltador.License.Services;

public static class LicenseTimeout
{
    public static readonly TimeSpan Default = TimeSpan.FromSeconds(30);
}
