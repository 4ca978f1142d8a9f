// Stand-in for the material deployment library: which endpoint its web clients use.
using Eltador.License;

namespace Eltador.MaterialDeployment.Adapter;

public static class MaterialDeploymentWebServiceOptions
{
    public static IWebServiceEndpoint UseMaterialDeploymentEndpoint(IWebServiceEndpoints endpoints) => endpoints.MaterialDeployment;
}
