// Stand-in for the renderer API: the console-variable API of a running renderer.
namespace Eltador.RendererApi;

public interface IEltadorSettingsApi
{
    /// <summary>
    /// Sets console variable <paramref name="name"/>; booleans may come as "1"/"0" or "true"/"false".
    /// </summary>
    EltadorResult SetSettingsValue(string name, string value);

    /// <summary>
    /// Runs a console line "name value..."; <paramref name="logCommand"/> also writes it to the renderer log.
    /// </summary>
    EltadorResult ExecuteConsoleCommand(string command, bool logCommand);
}
