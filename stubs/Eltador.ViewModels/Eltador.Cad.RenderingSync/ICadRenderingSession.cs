// Stand-in for the CAD link library: one rendering session of the host.
using Eltador.Cad.Assets;
using Eltador.Cad.Bim;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Cad.Views;

namespace Eltador.Cad.RenderingSync;

public interface ICadRenderingSession
{
    Task<AssetOperationResult[]> ExecuteAssetOperationsAsync(IProgress<int>? progress, params ICadAssetOperation[] operations);
    Task ExportDocumentAsync(ICadDocument document);
    Task ExportViewAsync(ICadView view);

    /// <summary>Exports the host's current viewport.</summary>
    Task ExportViewportAsync();

    Task<IBimElement[]> GetAllBimElementsAsync();
    Task StopLiveSyncAsync();
    Task OverwriteMaterialAsync(ICadMaterial material, Material data);

    /// <summary>Tells CAD whether the renderer may capture now and whether it is capturing.</summary>
    Task SetCaptureStateAsync(CaptureState captureState);

    Task SetLiveUpdatesRestrictionAsync(LiveUpdatesRestriction liveUpdatesRestriction);
    Task SetReportedViewAsync(ICadView view);
    Task SetExportTargetAsync(ExportTarget exportTarget);
}
