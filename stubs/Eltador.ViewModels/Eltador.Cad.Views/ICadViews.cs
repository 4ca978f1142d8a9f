// Stand-in for the CAD link library: the views of the host's open documents.
namespace Eltador.Cad.Views;

public interface ICadViews
{
    /// <summary>CAD asks for the view list panel.</summary>
    event EventHandler<OpenViewPanelRequestedEventArgs>? OpenViewPanelRequested;

    Task<IReadOnlyList<ICadView>> GetViewsAsync();
}
