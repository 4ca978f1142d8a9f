// Stand-in for the maker's network library: hands out HTTP clients.
namespace Eltador.Network;

public interface IHttpProvider
{
    HttpClient CreateClient();
}
