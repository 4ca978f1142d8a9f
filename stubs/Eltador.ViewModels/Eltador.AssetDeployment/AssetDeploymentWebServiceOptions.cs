// Stand-in for the asset deployment library: which endpoint its web clients use.
using Eltador.License;

namespace Eltador.AssetDeployment;

public static class AssetDeploymentWebServiceOptions
{
    public static IWebServiceEndpoint UseLegacyAssetDeploymentEndpoint(IWebServiceEndpoints endpoints) => endpoints.LegacyAssetDeployment;
}
