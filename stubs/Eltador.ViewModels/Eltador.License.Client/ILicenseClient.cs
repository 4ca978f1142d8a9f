// Stand-in for the licence server's client: the licence server's calls the program makes.
namespace Eltador.License.Client;

public interface ILicenseClient
{
    Task<string> PingAsync(TimeSpan timeout, CancellationToken cancellationToken = default);
}
