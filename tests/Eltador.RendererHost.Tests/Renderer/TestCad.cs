/*
 * Implements the CAD host's interfaces in memory. Most requests complete at once and append a
 * short text to Calls through Record, so a test can check which requests the program made and in
 * what order. Queries return fixed or empty answers. Documents sit in an ordered list whose last
 * entry is the active one. Open, Close, ChangeAccess and Rename change that state first and then
 * raise the matching events, which lets a test drive document changes from the CAD side.
 * StartRenderingSessionAsync returns this same object, so session requests land in the same Calls
 * list.
 */
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.Bim;
using Eltador.Cad.Materials;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;

namespace Eltador.RendererHost.Tests.Renderer;

/// <summary>
/// The CAD host's side, as the CAD link hands it to the program: documents, views and the rendering
/// session, recording what the program asks of them.
/// </summary>
internal sealed class TestCad : ICadDocuments, ICadRenderingSync, ICadRenderingSession, ICadEnvironment, ICadStoredRenderings, ICadViews, Eltador.Cad.EmbeddedData.ICadEmbeddedData
{
    /// <summary>
    /// Record locks this list before adding, so requests arriving at the same time cannot corrupt
    /// it; a reader that runs while the program may still be calling should take the same lock.
    /// </summary>
    public List<string> Calls { get; } = [];
    /// <summary>The documents' embedded data by key.</summary>
    public Dictionary<string, string> EmbeddedData { get; } = new();

    public event EventHandler<DocumentOpenedEventArgs>? DocumentOpened;
    public event EventHandler<DocumentClosedEventArgs>? DocumentClosed;
    public event EventHandler<DocumentAccessChangedEventArgs>? DocumentAccessChanged;
    public event EventHandler? DocumentRenamed;
    public event EventHandler<ActiveDocumentChangedEventArgs>? ActiveDocumentChanged;
    public event EventHandler<AsyncEventArgs>? StartRendererRequested;
    public event EventHandler<AsyncEventArgs>? OpenDocumentPanelRequested;
    public event EventHandler? BlockedApiAccessDetected;
    public event EventHandler? ApiAccessAvailable;

    public HostCad HostCad => HostCad.Rhino;
    public string HostBrandName => "Rhino";
    public CadVersionInformation CadVersionInformation { get; } = new("Rhino", "8.0");
    /// <summary>
    /// The most recently opened document that is still open, or null when none is. For example,
    /// open A then B gives B; closing B then gives A.
    /// </summary>
    public ICadDocument? ActiveDocument => _documents.LastOrDefault();

    private readonly List<ICadDocument> _documents = [];

    public ICadDocument[] GetAllDocuments() => [.. _documents];

    public event EventHandler<OpenViewPanelRequestedEventArgs>? OpenViewPanelRequested;

    public List<ICadView> Views { get; } = [];

    /// <summary>
    /// Returns a copy, so views added to Views later do not show up in a list the caller already
    /// holds.
    /// </summary>
    public Task<IReadOnlyList<ICadView>> GetViewsAsync() => Task.FromResult<IReadOnlyList<ICadView>>([.. Views]);

    public Task<string?> GetDataAsync(ICadDocument document, string key) => Task.FromResult(EmbeddedData.GetValueOrDefault(key));

    public event EventHandler<TakeScreenshotRequestEventArgs>? TakeScreenshotRequested;

    /// <summary>
    /// Only the file name is recorded, so assertions do not depend on the temporary folder the
    /// screenshot was written to.
    /// </summary>
    public Task StoreScreenshotAsync(ICadDocument document, string viewName, string filePath) => Record($"store {document.Name}/{viewName} {Path.GetFileName(filePath)}");

    public bool IsPerViewGeometrySupported() => false;
    public nint GetHostWindowHandle() => 0;
    public Task SetEltadorVersionAsync(string? eltadorVersion) => Record($"version {eltadorVersion}");
    public Task ExecuteNopInApiContextAsync() => Record("nop");
    public Task AllowSetForegroundWindowAsync(int processId) => Record("allow foreground");
    public Task<string?> GetHostAppUserModelIdAsync() => Task.FromResult<string?>(null);
    public Task SetHostAppUserModelIdAsync(string appUserModelId) => Record($"app id {appUserModelId}");


    /// <summary>
    /// The document is added before the events are raised, so handlers already see it in
    /// GetAllDocuments and as ActiveDocument. DocumentOpened is raised first, then
    /// ActiveDocumentChanged.
    /// </summary>
    public void Open(Document document)
    {
        _documents.Add(document);
        DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));
        ActiveDocumentChanged?.Invoke(this, new ActiveDocumentChangedEventArgs(document));
    }

    public void Close(Document document)
    {
        _documents.Remove(document);
        DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(document));
        // Raised with whatever ActiveDocument is after removal: the previously opened document, or
        // null. It fires even when the closed document was not the active one.
        ActiveDocumentChanged?.Invoke(this, new ActiveDocumentChangedEventArgs(ActiveDocument));
    }

    public void ChangeAccess(Document document, bool accessible)
    {
        // The flag is set before the event so handlers read the new state; the event carries a
        // one-element array.
        document.IsAccessible = accessible;
        DocumentAccessChanged?.Invoke(this, new DocumentAccessChangedEventArgs([document]));
    }

    public void Rename(Document document, string name)
    {
        document.Name = name;
        // The event carries no arguments, so handlers must read Name again to learn the new name.
        DocumentRenamed?.Invoke(this, EventArgs.Empty);
    }

    public Task PreselectViewForNextStartAsync(ICadView view) => Record($"preselect {view.Name}");
    public Task SetGraphicsOverrideStateAsync(bool displayFilterOverride) => Record($"graphics override {displayFilterOverride}");
    public Task ExportViewAsync(ICadView view) => Record($"export {view.Document.Name}/{view.Name}");
    public Task SetReportedViewAsync(ICadView view) => Record($"reported {view.Name}");
    public Task SetCaptureStateAsync(CaptureState captureState) => Record($"capture allowed {captureState.CapturingAllowed}");
    /// <summary>
    /// The host object itself serves as the rendering session.
    /// </summary>
    public Task<ICadRenderingSession> StartRenderingSessionAsync(CancellationToken cancellationToken) => Task.FromResult<ICadRenderingSession>(this);
    /// <summary>
    /// Returns one successful result per operation, in the same order, without performing any of
    /// them.
    /// </summary>
    public Task<AssetOperationResult[]> ExecuteAssetOperationsAsync(IProgress<int>? progress, params ICadAssetOperation[] operations) =>
        Task.FromResult(operations.Select(_ => new AssetOperationResult(true)).ToArray());
    public HashSet<string> FailingExports { get; } = [];
    /// <summary>
    /// A listed name yields a faulted task rather than a throw, so the IOException surfaces where
    /// the caller awaits; failed exports are not recorded in Calls.
    /// </summary>
    public Task ExportDocumentAsync(ICadDocument document) => FailingExports.Contains(document.Name)
        ? Task.FromException(new IOException($"{document.Name} could not be exported."))
        : Record($"export {document.Name}");
    public Task ExportViewportAsync() => Record("export viewport");
    public Task<IBimElement[]> GetAllBimElementsAsync() => Task.FromResult<IBimElement[]>([]);
    public Task StopLiveSyncAsync() => Record("stop live sync");
    public Task OverwriteMaterialAsync(ICadMaterial material, Material data) => Record($"overwrite {material.Name}");
    public Task SetLiveUpdatesRestrictionAsync(LiveUpdatesRestriction liveUpdatesRestriction) => Record($"live updates {liveUpdatesRestriction}");
    public Task SetExportTargetAsync(ExportTarget exportTarget) => Record($"export target {exportTarget}");

    /// <summary>
    /// Returns an already completed task, so every async request that uses this finishes
    /// synchronously.
    /// </summary>
    private Task Record(string call)
    {
        lock (Calls)
        {
            Calls.Add(call);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Name can change through Rename and IsAccessible through ChangeAccess; a new document starts
    /// accessible.
    /// </summary>
    public sealed class Document(string name) : ICadDocument
    {
        public string Name { get; set; } = name;
        public bool IsAccessible { get; set; } = true;
        public bool SupportsEmbeddedData => true;
    }

    /// <summary>
    /// The camera and sun given at construction are returned unchanged, as completed tasks.
    /// </summary>
    public sealed class View(string name, ICadDocument document, Camera camera, SunPosition sun) : ICadView
    {
        public string Name { get; } = name;
        public ICadDocument Document { get; } = document;
        public Task<Camera> GetCameraAsync() => Task.FromResult(camera);
        public Task<SunPosition> GetSunPositionAsync() => Task.FromResult(sun);
    }
}
