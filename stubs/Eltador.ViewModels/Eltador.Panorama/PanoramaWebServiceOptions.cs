// Stand-in for the panorama library: which endpoint its web client uses.
using Eltador.License;

namespace Eltador.Panorama;

public static class PanoramaWebServiceOptions
{
    public static IWebServiceEndpoint UsePanoramaEndpoint(IWebServiceEndpoints endpoints) => endpoints.Panorama;
}
