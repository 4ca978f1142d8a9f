// Stand-in for the maker's web-service endpoints: every service lives in a folder of the local
// cloud folder (no network).
using Eltador.License;

namespace Eltador.Endpoints;

public class WebServicesEndpoints : IWebServiceEndpoints
{
    private readonly LocalCloudFolder _folder = new();

    public IWebServiceEndpoint License => Endpoint("License");
    public IWebServiceEndpoint ClickTracking => Endpoint("ClickTracking");
    public IWebServiceEndpoint Feedback => Endpoint("Feedback");
    public IWebServiceEndpoint Versioning => Endpoint("Versioning");
    public IWebServiceEndpoint Panorama => Endpoint("Panorama");
    public IWebServiceEndpoint WebStandalone => Endpoint("WebStandalone");
    public IWebServiceEndpoint MaterialDeployment => Endpoint("MaterialDeployment");
    public IWebServiceEndpoint LegacyAssetDeployment => Endpoint("AssetDeployment");

    private FolderEndpoint Endpoint(string service) =>
        new(new UriBuilder(Uri.UriSchemeFile, "") { Path = Path.Combine(Path.GetFullPath(_folder.Root), service) + "/" }.Uri);

    private sealed record FolderEndpoint(Uri BaseUri) : IWebServiceEndpoint;
}
