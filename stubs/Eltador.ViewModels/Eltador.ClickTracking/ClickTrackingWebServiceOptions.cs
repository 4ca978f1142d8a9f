// Stand-in for the click-tracking library: which endpoint its web client uses.
using Eltador.License;

namespace Eltador.ClickTracking;

public static class ClickTrackingWebServiceOptions
{
    public static IWebServiceEndpoint UseClickTrackingEndpoint(IWebServiceEndpoints endpoints) => endpoints.ClickTracking;
}
