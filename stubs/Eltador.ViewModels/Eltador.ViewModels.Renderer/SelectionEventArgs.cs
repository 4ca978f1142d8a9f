// Stand-in for the maker's view-model library: a selection, deselection or hover in the renderer.
using Eltador.RendererApi;

namespace Eltador.ViewModels.Renderer;

public abstract class SelectionEventArgs(SelectionStatusChange statusChange) : EventArgs
{
    public SelectionStatusChange StatusChange { get; } = statusChange;
}
