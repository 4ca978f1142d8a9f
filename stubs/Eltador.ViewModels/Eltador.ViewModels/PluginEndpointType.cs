// Stand-in for the maker's view-model library: which web-service environment to use.
namespace Eltador.ViewModels;

public enum PluginEndpointType
{
    Production,
    Sandbox,
    Local,
}
