/*
 * One object answers each lookup the scene export makes of the world export, asset naming and
 * per-document storage. The storage properties and both CreateForDocument methods hand back the
 * object itself, the world is built fresh from the view's name, and each stored-data, view-data or
 * payload lookup reports a miss.
 */
using Eltador.Cad.Assets;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Views;
using Eltador.ViewModels.Assets;
using Eltador.ViewModels.EltadorViews;
using Eltador.ViewModels.LightManagement;
using Eltador.ViewModels.SiteContext;
using Eltador.WorldExport;

namespace Eltador.RendererHost.Tests.Batch;

/// <summary>
/// What the world export and the document storage hand the scene export: each view's world holds
/// one tree asset; nothing is stored in the documents.
/// </summary>
internal sealed class TestSceneData : IWorldInfoProvider, IAssetNameProvider, ISiteContextStorage, IDocumentDataStorage<SiteContextData>,
    IDocumentDataStorage<SiteContextConfiguration>, IEmbeddedEltadorViewsProviderFactory, IEmbeddedEltadorViewsProvider,
    IEmbeddedLightPresetsProviderFactory, IEmbeddedLightPresetsProvider
{
    /// <summary>
    /// Gets a new Guid once per test process. GetWorldInfoAsync references it and TryGetNamesAsync
    /// matches on its Id, so the tree asset in the world is the one named Oak.
    /// </summary>
    public static readonly ExportedAsset Tree = new(Guid.NewGuid(), "Library");

    public Task<WorldInfo> GetWorldInfoAsync(ICadView view) => Task.FromResult(new WorldInfo(
        new WorldTree(new ExportedInstance(view.Name, new ExportedDefinition("root"), [new ExportedInstance("tree", new ExportedDefinition(Tree), [])])),
        [new ExportedMaterial("Brick")]));

    /// <summary>
    /// Names every requested reference: Tree's id becomes Oak and any other becomes ?. ToDictionary
    /// throws if the same reference is passed twice.
    /// </summary>
    public Task<Dictionary<AssetReference, string>> TryGetNamesAsync(IEnumerable<AssetReference> assets, CancellationToken cancellationToken) =>
        Task.FromResult(assets.ToDictionary(a => a, a => a.Id == Tree.Id ? "Oak" : "?"));

    public IDocumentDataStorage<SiteContextData> SiteContextData => this;
    public IDocumentDataStorage<SiteContextConfiguration> SiteContextConfiguration => this;

    /// <summary>
    /// Assigns null to the out value and then tests it against null, so the result is always false.
    /// </summary>
    public bool UnsafeTryGetStoredData(ICadDocument document, out SiteContextData data) => (data = null!) is not null;
    public bool UnsafeTryGetStoredData(ICadDocument document, out SiteContextConfiguration data) => (data = null!) is not null;

    IEmbeddedEltadorViewsProvider IEmbeddedEltadorViewsProviderFactory.CreateForDocument(ICadDocument document) => this;
    IEmbeddedLightPresetsProvider IEmbeddedLightPresetsProviderFactory.CreateForDocument(ICadDocument document) => this;
    public bool TryGetViewData(string viewName, out EltadorViewData viewData) => (viewData = null!) is not null;
    public bool TryGetPayload(Guid id, out EmbeddedLightPreset preset) => (preset = null!) is not null;
}
