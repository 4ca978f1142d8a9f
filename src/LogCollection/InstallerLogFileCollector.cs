/*
 * Reports installer logs. It yields each installer debug log in the temporary path created within
 * SmartLogFileFilter.MaxFileAge, newest first and one entry apiece. It then adds the merged
 * commands log when MergeCommandsLogFiles produces one.
 */
using Eltador.FileSystem;
using Eltador.Logging.Collection;
using Eltador.ViewModels.Feedback;

namespace Eltador.RendererHost.LogCollection;

/// <summary>
///     Log file collector for the Installer application.
/// </summary>
public sealed partial class InstallerLogFileCollector(
    IFileSystemProvider fileSystemProvider,
    IApplicationDirectories applicationDirectories,
    IDeletionQueue deletionQueue,
    ILogger logger) : ILogFileCollector
{
    private const string Application = "Eltador.Installer";
    private IFileSystemProvider _fileSystemProvider = fileSystemProvider;

    private IApplicationDirectories _applicationDirectories = applicationDirectories;

    private IDeletionQueue _deletionQueue = deletionQueue;

    private ILogger _logger = logger;

    public IEnumerable<LogFileData> GetAvailableLogFiles()
    {
        // Each ? in the pattern matches exactly one character, so only names of exactly this shape
        // are listed.
        var files = Directory.GetFiles(TempPath.GetTempPath(), "installer_debug_????_??_??_??_??_??.log");
        foreach (var file in files
            .Where(file => DateTime.UtcNow - File.GetCreationTimeUtc(file) < SmartLogFileFilter.MaxFileAge)
            .OrderByDescending(File.GetCreationTimeUtc))
        {
            yield return new LogFileData(_fileSystemProvider.GetFileInfo(file))
            {
                Application = Application,
                Description = "Installer Debug Log File",
                Category = LogFileCategory.Log
            };
        }

        // A null result adds nothing, leaving only the debug logs.
        var debugLogFileData = MergeCommandsLogFiles();
        if (debugLogFileData != null)
            yield return debugLogFileData;
    }
}
