// Stand-in for the web-standalone library: which endpoint its web clients use.
using Eltador.License;

namespace Eltador.WebStandalone;

public static class WebStandaloneWebServiceOptions
{
    public static IWebServiceEndpoint UseWebStandaloneEndpoint(IWebServiceEndpoints endpoints) => endpoints.WebStandalone;
}
