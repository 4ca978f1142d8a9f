// Stand-in for the maker's view-model library: what the viewport showed at one moment.
using Eltador.Cad.Documents;
using Eltador.Cad.Views;

namespace Eltador.ViewModels.Renderer;

public class ViewportSnapshot
{
    public ICadDocument? Document { get; init; }
    public Camera? Camera { get; init; }
    public SunPosition? SunPosition { get; init; }
}
