/*
 * Reports the Chaos Cosmos Browser logs. It yields the install log from the base class, if found,
 * followed by the fixed cb.log file under the shared Chaos/Cosmos directory, which is in Common
 * Program Files on Windows and /Library on macOS.
 */
using System.Runtime.Versioning;
using Eltador.FileSystem;
using Eltador.Logging.Collection;

namespace Eltador.RendererHost.LogCollection;

public class ChaosCosmosBrowserLogFileCollector : ChaosAppLogFileCollector
{
    /// <summary>
    /// Kept here because the base class keeps its provider private.
    /// </summary>
    private readonly IFileSystemProvider _fileSystemProvider;

    /// <summary>
    /// Resolved once for the type. Any platform other than Windows or macOS makes the initializer
    /// throw PlatformNotSupportedException.
    /// </summary>
    private static readonly string LogDir = OperatingSystem.IsWindows()
        ? WindowsLogDir
        : OperatingSystem.IsMacOS()
            ? MacLogDir
            : throw new PlatformNotSupportedException();

    [SupportedOSPlatform("windows")]
    private static string WindowsLogDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "Chaos", "Cosmos");

    [SupportedOSPlatform("macos")]
    private static string MacLogDir => Path.Combine("/Library", "Chaos", "Cosmos");

    private static string LogFile => Path.Combine(LogDir, "cb.log");

    public override string ApplicationName => "Chaos Cosmos Browser";

    public ChaosCosmosBrowserLogFileCollector(IFileSystemProvider fileSystemProvider, IDeletionQueue deletionQueue, ILogger logger) : base(fileSystemProvider, deletionQueue, logger)
    {
        _fileSystemProvider = fileSystemProvider;
    }

    public override IEnumerable<LogFileData> GetAvailableLogFiles()
    {
        // Yield install log if it is available
        // ChaosAppLogFileCollector returns either an available install log file, or nothing
        foreach (var installLog in base.GetAvailableLogFiles())
            yield return installLog;

        // cb.log is reported in place rather than copied, and only when it exists.
        if (_fileSystemProvider.Exists(LogFile))
        {
            yield return new LogFileData(_fileSystemProvider.GetFileInfo(LogFile))
            {
                Application = ApplicationName,
                Description = "Log File",
                Category = LogFileCategory.Log,
            };
        }
    }
}
