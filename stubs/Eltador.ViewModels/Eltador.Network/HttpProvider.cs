// Stand-in for the maker's network library: HTTP clients that go through the configured proxy.
namespace Eltador.Network;

public class HttpProvider(IWebProxyProvider webProxyProvider) : IHttpProvider
{
    public HttpClient CreateClient() =>
        new(new HttpClientHandler { Proxy = webProxyProvider.GetProxy(), UseProxy = true });
}
