// Stand-in for the maker's network library: where the web services live.
namespace Eltador.Network;

public interface IWebServiceEndpoint
{
    Uri BaseUri { get; }
}
