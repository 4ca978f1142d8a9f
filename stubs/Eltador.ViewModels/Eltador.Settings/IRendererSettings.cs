// Stand-in for the maker's renderer-settings library: writes one renderer console variable.
using Eltador.RendererApi;

namespace Eltador.Settings;

public interface IRendererSettings
{
    void Set(IEltadorInstance eltador, string variable, object? value);
}
