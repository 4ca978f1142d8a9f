// Stand-in for the versioning library: which endpoint its web client uses.
using Eltador.License;

namespace Eltador.Versioning;

public static class VersioningWebServiceOptions
{
    public static IWebServiceEndpoint UseVersioningEndpoint(IWebServiceEndpoints endpoints) => endpoints.Versioning;
}
