// Stand-in for the CAD integration library: a host document and one of its views.
using Eltador.Cad.Documents;
using Eltador.Cad.Views;

namespace Eltador.Integration;

public record ViewportContext(ICadDocument Document, ICadView? View)
{
    public static ViewportContext CreateFromView(ICadView view) => new(view.Document, view);
}
