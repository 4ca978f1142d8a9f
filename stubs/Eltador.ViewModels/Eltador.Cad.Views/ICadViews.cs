// Stand-in for the CAD link library: the views of the host's open documents.
namespace Eltador.Cad.Views;

public interface ICadViews
{
    Task<IReadOnlyList<ICadView>> GetViewsAsync();
}
