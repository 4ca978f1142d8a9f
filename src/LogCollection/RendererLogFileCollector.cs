using Eltador.FileSystem;

namespace Eltador.RendererHost.LogCollection;

/// <summary>
/// Collects the native renderer's "Eltador.Renderer_*.log" files through the shared per-application directory logic.
/// </summary>
public sealed class RendererLogFileCollector(
    IFileSystemProvider fileSystemProvider,
    IApplicationDirectories applicationDirectories) : ApplicationLogFileCollector(fileSystemProvider, applicationDirectories)
{
    protected override string Application => "Eltador.Renderer";
}
