// Stand-in for the CAD link library: the views of the host's documents and the view panel request.
using System.Text.Json.Nodes;
using Eltador.Cad.Views;

namespace Eltador.Cad.Remote;

internal sealed class RemoteViews(CadLink link, RemoteDocuments documents) : ICadViews
{
    public event EventHandler<OpenViewPanelRequestedEventArgs>? OpenViewPanelRequested;

    /// <summary>From CAD's <c>[{"document","name"}]</c>; views of documents the program does not know are left out.</summary>
    public async Task<IReadOnlyList<ICadView>> GetViewsAsync()
    {
        var answer = await link.CallAsync("Views.GetViews");
        return (answer?.AsArray() ?? [])
            .Select(node => (Document: documents.Find((string?)node!["document"]), Name: (string)node["name"]!))
            .Where(view => view.Document != null)
            .Select(view => (ICadView)new RemoteView(link, view.Document!, view.Name))
            .ToList();
    }

    public Task<JsonNode?> HandleAsync(string member) => member switch
    {
        "OpenViewPanelRequested" => RemoteCad.RaiseAsync(this, OpenViewPanelRequested, new OpenViewPanelRequestedEventArgs()),
        _ => throw new InvalidOperationException($"Unknown views request '{member}'."),
    };
}
