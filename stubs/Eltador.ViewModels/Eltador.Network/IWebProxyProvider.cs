// Stand-in for the maker's network library: the proxy the settings name.
using System.Net;

namespace Eltador.Network;

public interface IWebProxyProvider
{
    IWebProxy? GetProxy();
}
