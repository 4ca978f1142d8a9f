// Stand-in for the maker's web-service library: where one web service lives.
namespace Eltador.License;

public interface IWebServiceEndpoint
{
    Uri BaseUri { get; }
}
