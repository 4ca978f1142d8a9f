// Stand-in for the licence library: which endpoint its web clients use.
namespace Eltador.License;

public static class LicenseWebServiceOptions
{
    public static IWebServiceEndpoint UseLicenseEndpoint(IWebServiceEndpoints endpoints) => endpoints.License;
}
