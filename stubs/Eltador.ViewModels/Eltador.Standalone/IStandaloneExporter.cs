// Stand-in for the maker's standalone library: writes the renderer's scene as standalone files.
namespace Eltador.Standalone;

public interface IStandaloneExporter
{
    /// <summary>The temporary folder the scene is written to.</summary>
    string TargetTempDir { get; }

    void ExportScene(string name, StandaloneMode mode);
    /// <summary>Deletes the temporary folder.</summary>
    void Cleanup();
}
