// Stand-in for the CAD link library: the host's side of rendering: its start and document panel
// requests, and the rendering session.
using System.Text.Json.Nodes;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;

namespace Eltador.Cad.Remote;

internal sealed class RemoteRenderingSync(CadLink link) : ICadRenderingSync
{
    public event EventHandler<AsyncEventArgs>? StartRendererRequested;
    public event EventHandler<AsyncEventArgs>? OpenDocumentPanelRequested;

    public async Task<ICadRenderingSession> StartRenderingSessionAsync(CancellationToken cancellationToken)
    {
        await link.CallAsync("RenderingSync.StartRenderingSession").WaitAsync(cancellationToken);
        return new RemoteRenderingSession(link);
    }

    public Task PreselectViewForNextStartAsync(ICadView view) => link.CallAsync("RenderingSync.PreselectViewForNextStart", CadWire.ViewArgs(view));

    public Task SetGraphicsOverrideStateAsync(bool displayFilterOverride) =>
        link.CallAsync("RenderingSync.SetGraphicsOverrideState", new JsonObject { ["displayFilterOverride"] = displayFilterOverride });

    public Task<JsonNode?> HandleAsync(string member) => member switch
    {
        "StartRendererRequested" => RemoteCad.RaiseAsync(this, StartRendererRequested, new AsyncEventArgs()),
        "OpenDocumentPanelRequested" => RemoteCad.RaiseAsync(this, OpenDocumentPanelRequested, new AsyncEventArgs()),
        _ => throw new InvalidOperationException($"Unknown rendering request '{member}'."),
    };
}
