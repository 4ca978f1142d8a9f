// Stand-in for the renderer API: where the renderer's log lines go.
namespace Eltador.RendererApi;

public interface IRendererLogger
{
    /// <summary>
    /// Logs <paramref name="textBegin"/> now and <paramref name="textEnd"/> when the scope is disposed.
    /// </summary>
    IDisposable BeginScope(string textBegin, string textEnd);

    void Log(RendererLogLevel level, string text);
}
