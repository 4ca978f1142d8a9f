// Stand-in for the maker's renderer library: the licence does not allow the action.
namespace Eltador.Renderer;

public class EltadorLicenseInvalidException(string action)
    : InvalidOperationException($"The licence does not allow '{action}'.")
{
    public string Action { get; } = action;
}
