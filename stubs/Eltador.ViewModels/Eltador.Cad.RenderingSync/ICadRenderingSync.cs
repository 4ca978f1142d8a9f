// Stand-in for the CAD link library: the host's side of rendering.
using Eltador.Cad.Views;

namespace Eltador.Cad.RenderingSync;

public interface ICadRenderingSync
{
    /// <summary>The host's start button: open the renderer (or re-export into the open one).</summary>
    event EventHandler<AsyncEventArgs>? StartRendererRequested;
    event EventHandler<AsyncEventArgs>? OpenDocumentPanelRequested;

    /// <summary>Opens the session in which CAD exports its scene to the renderer.</summary>
    Task<ICadRenderingSession> StartRenderingSessionAsync(CancellationToken cancellationToken);

    Task PreselectViewForNextStartAsync(ICadView view);
    Task SetGraphicsOverrideStateAsync(bool displayFilterOverride);
}
