using Eltador.FileSystem;

namespace Eltador.RendererHost.LogCollection;

/// <summary>
/// Collects the standalone host's "Eltador.StandaloneHost_*.log" files through the shared per-application directory logic.
/// </summary>
public sealed class StandaloneHostLogFileCollector(
    IFileSystemProvider fileSystemProvider,
    IApplicationDirectories applicationDirectories) : ApplicationLogFileCollector(fileSystemProvider, applicationDirectories)
{
    protected override string Application => "Eltador.StandaloneHost";
}
