// Stand-in for the renderer API: the level of a renderer log line.
namespace Eltador.RendererApi;

public enum RendererLogLevel
{
    Debug,
    Info,
    Warning,
    Error,
    Fatal,
}
