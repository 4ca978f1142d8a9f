using Eltador.FileSystem;

namespace Eltador.RendererHost.LogCollection;

/// <summary>
/// Collects the renderer host's own "Eltador.RendererHost_*.log" files through the shared per-application directory logic.
/// </summary>
public sealed class RendererHostLogFileCollector(
    IFileSystemProvider fileSystemProvider,
    IApplicationDirectories applicationDirectories) : ApplicationLogFileCollector(fileSystemProvider, applicationDirectories)
{
    protected override string Application => "Eltador.RendererHost";
}
