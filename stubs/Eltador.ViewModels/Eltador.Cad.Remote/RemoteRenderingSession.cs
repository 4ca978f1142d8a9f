// Stand-in for the CAD link library: a rendering session; every call goes to CAD.
using System.Text.Json.Nodes;
using Eltador.Cad.Assets;
using Eltador.Cad.Bim;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;

namespace Eltador.Cad.Remote;

internal sealed class RemoteRenderingSession(CadLink link) : ICadRenderingSession
{
    /// <summary>Each operation goes as <c>{"type", ...its properties}</c>; CAD answers one result per operation.</summary>
    public async Task<AssetOperationResult[]> ExecuteAssetOperationsAsync(IProgress<int>? progress, params ICadAssetOperation[] operations)
    {
        var sent = new JsonArray();
        foreach (var operation in operations)
        {
            var node = CadWire.ToNode(operation)!.AsObject();
            node["type"] = operation.GetType().Name;
            sent.Add(node);
        }

        var results = CadWire.FromNode<AssetOperationResult[]>(await link.CallAsync("Session.ExecuteAssetOperations", new JsonObject { ["operations"] = sent })) ?? [];
        progress?.Report(100);
        return results;
    }

    public Task ExportDocumentAsync(ICadDocument document) =>
        link.CallAsync("Session.ExportDocument", new JsonObject { ["document"] = CadWire.DocumentId(document) });

    public Task ExportViewAsync(ICadView view) => link.CallAsync("Session.ExportView", CadWire.ViewArgs(view));

    public Task ExportViewportAsync() => link.CallAsync("Session.ExportViewport");

    public async Task<IBimElement[]> GetAllBimElementsAsync() =>
        CadWire.FromNode<CadBimElement[]>(await link.CallAsync("Session.GetAllBimElements")) ?? [];

    public Task StopLiveSyncAsync() => link.CallAsync("Session.StopLiveSync");

    public Task OverwriteMaterialAsync(ICadMaterial material, Material data) =>
        link.CallAsync("Session.OverwriteMaterial", new JsonObject { ["material"] = material.Name, ["data"] = CadWire.ToNode(data) });

    public Task SetCaptureStateAsync(CaptureState captureState) =>
        link.CallAsync("Session.SetCaptureState", CadWire.ToNode(captureState)!.AsObject());

    public Task SetLiveUpdatesRestrictionAsync(LiveUpdatesRestriction liveUpdatesRestriction) =>
        link.CallAsync("Session.SetLiveUpdatesRestriction", new JsonObject { ["restriction"] = liveUpdatesRestriction.ToString() });

    public Task SetReportedViewAsync(ICadView view) => link.CallAsync("Session.SetReportedView", CadWire.ViewArgs(view));

    public Task SetExportTargetAsync(ExportTarget exportTarget) =>
        link.CallAsync("Session.SetExportTarget", new JsonObject { ["target"] = exportTarget.ToString() });
}
