// Stand-in for the maker's view-model library: an annotation picked in the renderer.
using Eltador.RendererApi;

namespace Eltador.ViewModels.Renderer;

public class AnnotationSelectionEventArgs(int annotationId, SelectionStatusChange statusChange) : SelectionEventArgs(statusChange)
{
    public int AnnotationId { get; } = annotationId;
}
