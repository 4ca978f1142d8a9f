// Stand-in for the maker's standalone library: writes the shown document's scene description
// (<name>/scene.json: document, renderer version, mode) to a temporary folder, with the viewer
// page (index.html) for a web export.
using System.Text.Json;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.Standalone;

public class StandaloneExporter(IEltadorInstance eltadorInstance, IRendererActiveDocumentObserver activeDocument) : IStandaloneExporter
{
    public string TargetTempDir { get; } = Path.Combine(Path.GetTempPath(), "EltadorStandalone", Guid.NewGuid().ToString("N"));

    public void ExportScene(string name, StandaloneMode mode)
    {
        var document = activeDocument.Source?.Name ?? throw new InvalidOperationException("The renderer shows no document.");
        var sceneFolder = Path.Combine(TargetTempDir, name);
        Directory.CreateDirectory(sceneFolder);
        File.WriteAllText(Path.Combine(sceneFolder, "scene.json"), JsonSerializer.Serialize(new
        {
            Document = document,
            RendererVersion = eltadorInstance.GetVersion(),
            Mode = mode.ToString(),
        }));
        if (mode == StandaloneMode.WebExport)
        {
            File.WriteAllText(Path.Combine(TargetTempDir, "index.html"),
                $"<!DOCTYPE html><html><head><title>{document}</title></head><body data-scene=\"{name}/scene.json\"></body></html>");
        }
    }

    public void Cleanup()
    {
        if (Directory.Exists(TargetTempDir))
        {
            Directory.Delete(TargetTempDir, true);
        }
    }
}
