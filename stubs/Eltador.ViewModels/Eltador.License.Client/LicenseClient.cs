// Stand-in for the licence server's client. No licence server exists here: every request is
// refused, whatever the endpoint and proxy.
using Eltador.Network;

namespace Eltador.License.Client;

public class LicenseClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint) : ILicenseClient
{
    public Task<string> PingAsync(TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        throw new HttpRequestException($"The licence server at '{endpoint.BaseUri}' refused the connection.");
    }
}
