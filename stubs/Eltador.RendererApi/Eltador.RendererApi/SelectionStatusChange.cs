// Stand-in for the renderer API: what happened to a picked entity or annotation.
namespace Eltador.RendererApi;

public enum SelectionStatusChange
{
    Selected,
    Deselected,
    Hovered,
}
