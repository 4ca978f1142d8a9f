using Eltador.FileSystem;

namespace Eltador.RendererHost.LogCollection;

/// <summary>
/// Collects "Eltador.CustomAssetEditor_*.log" files through the shared per-application directory
/// logic.
/// </summary>
public sealed class CustomAssetEditorLogFileCollector(
    IFileSystemProvider fileSystemProvider,
    IApplicationDirectories applicationDirectories) : ApplicationLogFileCollector(fileSystemProvider, applicationDirectories)
{
    protected override string Application => "Eltador.CustomAssetEditor";
}
