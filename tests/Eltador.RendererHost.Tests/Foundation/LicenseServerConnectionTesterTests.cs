/*
 * Pings through a proxy on a loopback port, with the service endpoint on that same port, and
 * expects the attempt to be refused. The test checks that the refusal comes back as an error
 * result whose message mentions it, and that it is also logged at error level.
 */
using Eltador.License;
using Eltador.Network;

namespace Eltador.RendererHost.Tests.Foundation;

public class LicenseServerConnectionTesterTests
{
    [Fact]
    public async Task ProxyCheck_IsRefused_AndReportedAsAnError()
    {
        var logger = new ListLogger();
        var tester = new LicenseServerConnectionTester(new Endpoint(), new TestDirectories(TestEnvironment.NewTempDirectory()), logger);

        var result = await tester.PingWithProxyAsync(new WebProxySettings { UseSystemProxy = false, Url = "127.0.0.1", Port = 9 });

        Assert.Equal(ConnectionTestState.Error, result.State);
        Assert.Contains("refused", result.Message);
        Assert.Contains(logger.Lines, l => l.Level == LogLevel.Error);
    }

    private sealed class Endpoint : IWebServiceEndpoint
    {
        public Uri BaseUri => new("http://127.0.0.1:9/");
    }
}
