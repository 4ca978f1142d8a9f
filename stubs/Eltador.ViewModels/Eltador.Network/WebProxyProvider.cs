// Stand-in for the maker's network library: builds the proxy from the project settings.
using System.Net;
using Eltador.ViewModels;

namespace Eltador.Network;

public class WebProxyProvider(IProjectSettings projectSettings) : IWebProxyProvider
{
    public IWebProxy? GetProxy()
    {
        var settings = projectSettings.WebProxySettings;
        if (settings.UseSystemProxy || string.IsNullOrEmpty(settings.Url))
        {
            return WebRequest.DefaultWebProxy;
        }

        var proxy = new WebProxy(settings.Url, settings.Port);
        if (!string.IsNullOrEmpty(settings.Username))
        {
            proxy.Credentials = new NetworkCredential(settings.Username, settings.Password);
        }

        return proxy;
    }
}
