// Stand-in for the licence library: the proxy used to reach the licence server.
namespace Eltador.License;

public class WebProxySettings
{
    public bool UseSystemProxy { get; set; } = true;
    public string? Url { get; set; }
    public short Port { get; set; }
    public string? Username { get; set; }
    public string? Password { get; set; }
}
