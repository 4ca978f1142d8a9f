using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;

namespace Eltador.RendererHost.Tests.Renderer;

/// <summary>
/// The CAD host's side, as the CAD link hands it to the program: documents, views and the rendering
/// session, recording what the program asks of them.
/// </summary>
internal sealed class TestCad : ICadDocuments, ICadRenderingSync, ICadRenderingSession, ICadEnvironment, IEltadorViewDataManager
{
    public List<string> Calls { get; } = [];
    public Dictionary<string, string> LinkedPresets { get; } = new();
    public Dictionary<string, LightPresetReference> LinkedLightPresets { get; } = new();
    public Dictionary<string, ViewSunPosition> StoredSuns { get; } = new();

    public event EventHandler<DocumentOpenedEventArgs>? DocumentOpened;
    public event EventHandler<DocumentClosedEventArgs>? DocumentClosed;
    public event EventHandler<DocumentAccessChangedEventArgs>? DocumentAccessChanged;
    public event EventHandler? DocumentRenamed;

    public event EventHandler? BlockedApiAccessDetected;
    public event EventHandler? ApiAccessAvailable;

    public HostCad HostCad => HostCad.Rhino;
    public Version CadVersionInformation { get; } = new(8, 1, 2);
    public string HostBrandName => "Rhino";

    public bool IsPerViewGeometrySupported() => false;

    public void Open(Document document) => DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));

    public void Close(Document document) => DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(document));

    public void ChangeAccess(Document document, bool accessible)
    {
        document.IsAccessible = accessible;
        DocumentAccessChanged?.Invoke(this, new DocumentAccessChangedEventArgs([document]));
    }

    public void Rename(Document document, string name)
    {
        document.Name = name;
        DocumentRenamed?.Invoke(this, EventArgs.Empty);
    }

    public Task PreselectViewForNextStartAsync(ICadView view) => Record($"preselect {view.Name}");
    public Task SetGraphicsOverrideStateAsync(bool displayFilterOverride) => Record($"graphics override {displayFilterOverride}");
    public Task ExportViewAsync(ICadView view) => Record($"export {view.Document.Name}/{view.Name}");
    public Task SetReportedViewAsync(ICadView view) => Record($"reported {view.Name}");

    public bool TryGetSunPosition(ICadView view, out ViewSunPosition sunPosition) => StoredSuns.TryGetValue(view.Name, out sunPosition!);
    public bool TryGetLinkedSettingsName(ICadView view, out string presetName) => LinkedPresets.TryGetValue(view.Name, out presetName!);
    public bool TryGetLinkedLightPreset(ICadView view, out LightPresetReference presetReference) =>
        LinkedLightPresets.TryGetValue(view.Name, out presetReference!);

    private Task Record(string call)
    {
        lock (Calls)
        {
            Calls.Add(call);
        }

        return Task.CompletedTask;
    }

    public sealed class Document(string name) : ICadDocument
    {
        public string Name { get; set; } = name;
        public bool IsAccessible { get; set; } = true;
        public bool SupportsEmbeddedData => true;
    }

    public sealed class View(string name, ICadDocument document, Camera camera, SunPosition sun) : ICadView
    {
        public string Name { get; } = name;
        public ICadDocument Document { get; } = document;
        public Task<Camera> GetCameraAsync() => Task.FromResult(camera);
        public Task<SunPosition> GetSunPositionAsync() => Task.FromResult(sun);
    }
}
