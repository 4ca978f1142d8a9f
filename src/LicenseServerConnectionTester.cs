/*
 * Checks whether the license server can be reached through a given proxy configuration, and
 * reports the outcome as a result value rather than an exception.
 */
using Eltador.ExtensionMethods;
using Eltador.License;
using Eltador.License.Client;
using Eltador.Network;
using Eltador.RendererHost.Configuration;
using Eltador.ViewModels;

namespace Eltador.RendererHost;

public class LicenseServerConnectionTester : ILicenseServerConnectionTester
{
	private readonly IWebServiceEndpoint _webServiceEndpoint;
	private readonly IApplicationDirectories _applicationDirectories;
	private readonly ILogger _logger;

	public LicenseServerConnectionTester(IWebServiceEndpoint webServiceEndpoint, IApplicationDirectories applicationDirectories, ILogger logger)
	{
		_webServiceEndpoint = webServiceEndpoint;
		_applicationDirectories = applicationDirectories;
		_logger = logger;
	}

	public async Task<ConnectionTestResult> PingWithProxyAsync(WebProxySettings proxySettings, CancellationToken cancellationToken = default)
	{
		try
		{
			// Wraps the bare proxy settings so the proxy provider can consume them, then pings
			// with a 4-second limit.
			string status = await new LicenseClient(new HttpProvider(new WebProxyProvider(new WebProxySettingsWrapper(proxySettings, _applicationDirectories))), _webServiceEndpoint)
					.PingAsync(TimeSpan.FromSeconds(4), cancellationToken);
			_logger.LogInformation($"Proxy check returned '{status}'");
			// Only the exact status "OK" counts as success; any other text is returned as an error
			// with that text.
			return new ConnectionTestResult(status == "OK" ? ConnectionTestState.Success : ConnectionTestState.Error, status);
		}
		catch (Exception e)
		{
			// Every exception, including cancellation, is logged and turned into an error result,
			// so callers get a value back.
			_logger.LogException(e);
			return new ConnectionTestResult(ConnectionTestState.Error, e.GetFullMessage());
		}
	}

	private class WebProxySettingsWrapper : XmlProjectSettings
	{
		/// <summary>
		/// Only the proxy settings are filled in; the other base constructor arguments are passed
		/// as null.
		/// </summary>
		public WebProxySettingsWrapper(WebProxySettings webProxySettings, IApplicationDirectories directories) : base(null, directories, null)
		{
			WebProxySettings = webProxySettings;
		}
	}
}
