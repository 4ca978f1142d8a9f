// Stand-in for the renderer API: the annotation API of a running renderer.
namespace Eltador.RendererApi;

public interface IEltadorAnnotationApi
{
    EltadorResult RegisterAnnotationSelectionChangedCallback(Action<int, SelectionStatusChange> callback, ref IDisposable? subscription);
}
