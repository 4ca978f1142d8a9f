// Stand-in for the CAD link library: the CAD host over the link. The parts that are only CAD's
// buttons (and the two the program only registers) are this object itself.
using System.Text.Json.Nodes;
using Eltador.Cad.Assets;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.SiteLocations;
using Eltador.Cad.Sounds;
using Eltador.Cad.Views;

namespace Eltador.Cad.Remote;

internal sealed class RemoteCad : ICad, ICadConfiguration, ICadLicense, ICadAssets, ICadSound, ICadUploadManagement, ICadSettings,
    ICadFeedbackDialog, ICadAboutDialog, ICadStoredRenderings, ICadMaterials, ICadSiteLocations, ICadCustomObjects
{
    private readonly CadLink _link;
    private readonly RemoteDocuments _documents;
    private readonly RemoteViews _views;
    private readonly RemoteRenderingSync _renderingSync;
    private readonly TaskCompletionSource _connected = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private RemoteEnvironment? _environment;

    public RemoteCad(CadLink link)
    {
        _link = link;
        _documents = new RemoteDocuments(link);
        _views = new RemoteViews(link, _documents);
        _renderingSync = new RemoteRenderingSync(link);
        EmbeddedData = new RemoteEmbeddedData(link);
    }

    public event EventHandler<AsyncEventArgs>? OpenEltadorStoreRequested;
    public event EventHandler<AsyncEventArgs>? OpenUserAreaRequested;
    public event EventHandler<AsyncEventArgs>? OpenAssetLibraryRequested;
    public event EventHandler<LinkAssetToFamilyEventArgs>? LinkAssetToFamilyRequested;
    public event EventHandler<SoundSourcePlacementRequestedEventArgs>? SoundSourcePlacementRequested;
    public event EventHandler<AsyncEventArgs>? OpenUploadManagementDialogRequested;
    public event EventHandler<AsyncEventArgs>? OpenGeneralSettingsDialogRequested;
    public event EventHandler<AsyncEventArgs>? OpenFeedbackDialogRequested;
    public event EventHandler<AsyncEventArgs>? OpenAboutDialogRequested;
    public event EventHandler<TakeScreenshotRequestEventArgs>? TakeScreenshotRequested;
    public event EventHandler<MaterialEditorOpenEventArgs>? OpenMaterialEditorRequested;
    public event EventHandler<AsyncEventArgs>? OpenMaterialLibraryRequested;
    public event EventHandler<AsyncEventArgs>? OpenCustomObjectsDialogRequested;
    public event EventHandler<SaveNativeObjectAsExternalDocumentRequestEventArgs>? SaveNativeObjectAsExternalDocumentRequested;

    /// <summary>Read by <see cref="LoadAsync"/>, before the program is handed this object.</summary>
    public ICadEnvironment Environment => _environment ?? throw new InvalidOperationException("The CAD link is not loaded.");
    public ICadConfiguration Configuration => this;
    public ICadLicense License => this;
    public ICadAssets Assets => this;
    public ICadSound Sound => this;
    public ICadUploadManagement UploadManagement => this;
    public ICadSettings Settings => this;
    public ICadFeedbackDialog FeedbackDialog => this;
    public ICadAboutDialog AboutDialog => this;
    public ICadRenderingSync RenderingSync => _renderingSync;
    public ICadDocuments Documents => _documents;
    public ICadEmbeddedData EmbeddedData { get; }
    public ICadViews Views => _views;
    public ICadStoredRenderings StoredRenderings => this;
    public ICadMaterials Materials => this;
    public ICadSiteLocations SiteLocations => this;
    public ICadCustomObjects CustomObjects => this;

    /// <summary>Raises a CAD request and completes when every task its handlers added has completed.</summary>
    public static async Task<JsonNode?> RaiseAsync<T>(object sender, EventHandler<T>? handler, T e) where T : AsyncEventArgs
    {
        handler?.Invoke(sender, e);
        await e.WhenAllAwaitedAsync();
        return null;
    }

    /// <summary>Reads what the program reads without a call: the host's facts and its documents.</summary>
    public async Task LoadAsync()
    {
        _environment = new RemoteEnvironment(_link, await _link.CallAsync("Environment.GetInfo") ?? throw new InvalidDataException("CAD sent no environment."));
        await _documents.LoadAsync();
    }

    /// <summary>CAD's requests wait until the program has subscribed to them.</summary>
    public void SetConnected() => _connected.TrySetResult();

    public Task StoreScreenshotAsync(ICadDocument document, string viewName, string filePath) =>
        _link.CallAsync("StoredRenderings.StoreScreenshot",
            new JsonObject { ["document"] = CadWire.DocumentId(document), ["view"] = viewName, ["path"] = filePath });

    public Task SaveNativeObjectAsExternalDocumentAsync(ICadDocument document, string nativeObjectId, string filePath) =>
        _link.CallAsync("CustomObjects.SaveNativeObjectAsExternalDocument",
            new JsonObject { ["document"] = CadWire.DocumentId(document), ["objectId"] = nativeObjectId, ["path"] = filePath });

    /// <summary>One CAD request: "Part.Member" and its arguments.</summary>
    public async Task<JsonNode?> HandleRequestAsync(string call, JsonObject args)
    {
        if (!_connected.Task.IsCompleted)
            await _connected.Task;

        int dot = call.IndexOf('.');
        string member = call[(dot + 1)..];
        return call[..Math.Max(dot, 0)] switch
        {
            "Documents" => _documents.Handle(member, args),
            "Environment" => _environment!.Handle(member),
            "Views" => await _views.HandleAsync(member),
            "RenderingSync" => await _renderingSync.HandleAsync(member),
            _ => await HandleButtonAsync(call, args),
        };
    }

    private Task<JsonNode?> HandleButtonAsync(string call, JsonObject args) => call switch
    {
        "License.OpenEltadorStoreRequested" => RaiseAsync(this, OpenEltadorStoreRequested, new AsyncEventArgs()),
        "License.OpenUserAreaRequested" => RaiseAsync(this, OpenUserAreaRequested, new AsyncEventArgs()),
        "AboutDialog.OpenAboutDialogRequested" => RaiseAsync(this, OpenAboutDialogRequested, new AsyncEventArgs()),
        "FeedbackDialog.OpenFeedbackDialogRequested" => RaiseAsync(this, OpenFeedbackDialogRequested, new AsyncEventArgs()),
        "Settings.OpenGeneralSettingsDialogRequested" => RaiseAsync(this, OpenGeneralSettingsDialogRequested, new AsyncEventArgs()),
        "UploadManagement.OpenUploadManagementDialogRequested" => RaiseAsync(this, OpenUploadManagementDialogRequested, new AsyncEventArgs()),
        "Materials.OpenMaterialLibraryRequested" => RaiseAsync(this, OpenMaterialLibraryRequested, new AsyncEventArgs()),
        "Materials.OpenMaterialEditorRequested" => RaiseAsync(this, OpenMaterialEditorRequested,
            new MaterialEditorOpenEventArgs((string?)args["material"] is { } material ? new CadMaterial(material) : null)),
        "Assets.OpenAssetLibraryRequested" => RaiseAsync(this, OpenAssetLibraryRequested, new AsyncEventArgs()),
        "Assets.LinkAssetToFamilyRequested" => LinkAssetToFamilyAsync(args),
        "CustomObjects.OpenCustomObjectsDialogRequested" => RaiseAsync(this, OpenCustomObjectsDialogRequested, new AsyncEventArgs()),
        "CustomObjects.SaveNativeObjectAsExternalDocumentRequested" => RaiseAsync(this, SaveNativeObjectAsExternalDocumentRequested,
            new SaveNativeObjectAsExternalDocumentRequestEventArgs(
                _documents.Find((string?)args["document"]) ?? throw new InvalidOperationException("Unknown document."),
                (string)args["objectId"]!, (string?)args["nameHint"] ?? (string)args["objectId"]!)),
        "StoredRenderings.TakeScreenshotRequested" => RaiseAsync(this, TakeScreenshotRequested, new TakeScreenshotRequestEventArgs()),
        "Sound.SoundSourcePlacementRequested" => RaiseAsync(this, SoundSourcePlacementRequested,
            new SoundSourcePlacementRequestedEventArgs(new SoundSourcePlacementStrategy(soundFile =>
                _link.CallAsync("Sound.PlaceSoundSource", new JsonObject { ["file"] = soundFile })))),
        _ => throw new InvalidOperationException($"Unknown CAD request '{call}'."),
    };

    /// <summary>Answers <c>{"selectedFamily"}</c> (null: none chosen).</summary>
    private async Task<JsonNode?> LinkAssetToFamilyAsync(JsonObject args)
    {
        var e = new LinkAssetToFamilyEventArgs((string)args["asset"]!,
            (args["families"]?.AsArray() ?? []).Select(family => (string)family!).ToArray());
        await RaiseAsync(this, LinkAssetToFamilyRequested, e);
        return new JsonObject { ["selectedFamily"] = e.SelectedFamily };
    }
}
