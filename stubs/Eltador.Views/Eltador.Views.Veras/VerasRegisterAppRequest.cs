// Stand-in for the maker's UI library: the host program's registration with the external AI web app.
namespace Eltador.Views.Veras;

public class VerasRegisterAppRequest
{
    public string AppName { get; init; } = string.Empty;
    public string AppVersion { get; init; } = string.Empty;
    public string Fingerprint { get; init; } = string.Empty;
    public string? HostName { get; init; }
    public bool UseSystemAccess { get; init; }
}
