// Stand-in for the maker's web-service library: the endpoints of every web service.
namespace Eltador.License;

public interface IWebServiceEndpoints
{
    IWebServiceEndpoint License { get; }
    IWebServiceEndpoint ClickTracking { get; }
    IWebServiceEndpoint Feedback { get; }
    IWebServiceEndpoint Versioning { get; }
    IWebServiceEndpoint Panorama { get; }
    IWebServiceEndpoint WebStandalone { get; }
    IWebServiceEndpoint MaterialDeployment { get; }
    IWebServiceEndpoint LegacyAssetDeployment { get; }
}
