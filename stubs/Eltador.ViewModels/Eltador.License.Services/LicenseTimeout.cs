// Stand-in for the maker's licence library: how long a licence request may take.
namespace Eltador.License.Services;

public static class LicenseTimeout
{
    public static TimeSpan Default { get; } = TimeSpan.FromSeconds(30);
}
