// Stand-in for the licence library: tests whether the licence server can be reached.
namespace Eltador.License;

public interface ILicenseServerConnectionTester
{
    Task<ConnectionTestResult> PingWithProxyAsync(WebProxySettings proxySettings, CancellationToken cancellationToken = default);
}
