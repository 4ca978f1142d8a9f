/*
 * Collects Chaos Cloud Client logs. It first yields the install log found by the base class, then
 * one merged file built from recent files in the per-user ccloud log directory. Merging gathers
 * the text of the newest files into a single file in a fresh temporary directory, so the result
 * can be attached as one log.
 */
using System.Runtime.Versioning;
using Eltador.FileSystem;
using Eltador.Logging.Collection;
using Eltador.ViewModels.Feedback;

namespace Eltador.RendererHost.LogCollection;

public class ChaosCloudClientLogFileCollector : ChaosAppLogFileCollector
{
    const int MaxLogLines = 1000;

    /// <summary>
    /// These fields are kept here because the base class holds its copies privately.
    /// </summary>
    private readonly IFileSystemProvider _fileSystemProvider;

    private readonly IDeletionQueue _deletionQueue;

    private readonly ILogger _logger;

    /// <summary>
    /// Resolved once for the type. On platforms other than Windows and macOS the initializer throws
    /// PlatformNotSupportedException.
    /// </summary>
    private static readonly string LogDir = OperatingSystem.IsWindows()
        ? WindowsLogDir
        : OperatingSystem.IsMacOS()
            ? MacLogDir
            : throw new PlatformNotSupportedException();

    [SupportedOSPlatform("windows")]
    private static string WindowsLogDir =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ccloud", "log");

    [SupportedOSPlatform("macos")]
    private static string MacLogDir =>
        Path.Combine([Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support", "Chaos", "ccloud", "log"]);

    public override string ApplicationName => "Chaos Cloud Client";

    public ChaosCloudClientLogFileCollector(IFileSystemProvider fileSystemProvider, IDeletionQueue deletionQueue, ILogger logger) : base(fileSystemProvider, deletionQueue, logger)
    {
        _fileSystemProvider = fileSystemProvider;
        _deletionQueue = deletionQueue;
        _logger = logger;
    }

    public override IEnumerable<LogFileData> GetAvailableLogFiles()
    {
        // Yield install log if it is available
        // ChaosAppLogFileCollector returns either an available install log file, or nothing

        foreach (var installLog in base.GetAvailableLogFiles())
            yield return installLog;

        // Without the log directory, only the install log, if any, is returned.
        if (!Directory.Exists(LogDir))
            yield break;

        var logInfo = MergeLogFiles();

        if (logInfo != null)
            yield return logInfo;
    }

    /// <summary>
    /// Returns null after logging when anything outside the per-file reads fails. If no file
    /// qualifies, an empty merged file is still written and returned.
    /// </summary>
    private LogFileData? MergeLogFiles()
    {
        try
        {
            var lines = new List<string>();

            string uniqueTempDir = Path.Combine(ApplicationDirectories.Temporary, Path.GetRandomFileName());

            _fileSystemProvider.DeleteDirectoryIfExists(uniqueTempDir);
            _fileSystemProvider.CreateDirectory(uniqueTempDir);
            _deletionQueue.AddDirectoryDeletion(uniqueTempDir);

            // Select the recently created files and sort them by creation time (descending)
            var files = Directory.GetFiles(LogDir, "*.*")
                .Where(file => DateTime.UtcNow - File.GetCreationTimeUtc(file) < SmartLogFileFilter.MaxFileAge)
                .OrderByDescending(File.GetCreationTimeUtc);

            var mergedPath = Path.Combine(uniqueTempDir, LogFileNamePrefix + ".log");
            // Files are visited newest first, and each file's lines are inserted in front of those
            // already gathered, so the output runs oldest to newest. With an older file B and a
            // newer file A, lines becomes A, then B followed by A.
            foreach (var path in files)
            {
                string[] fileLines;
                
                try
                {
                    // FileShare.ReadWrite lets the file be opened while the client still has it
                    // open for writing. Splitting on '\n' with RemoveEmptyEntries drops blank
                    // lines.
                    using var stream = new StreamReader(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                    fileLines = stream.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
                }
                catch (Exception ex)
                {
                    // An unreadable file is logged and skipped, and the merge continues with the
                    // remaining files.
                    _logger.LogException(ex);
                    continue;
                }

                lines.InsertRange(0, fileLines);

                // The limit is checked only after a whole file is added, so the merged file can
                // exceed MaxLogLines. For example, 900 lines plus a 300-line file gives 1200
                // before the loop stops.
                if (lines.Count >= MaxLogLines)
                    break;
            }

            _fileSystemProvider.WriteAllLines(mergedPath, lines);

            return new LogFileData(_fileSystemProvider.GetFileInfo(mergedPath))
            {
                Application = ApplicationName,
                Description = "Merged Log File",
                Category = LogFileCategory.Log,
            };

        }
        catch (Exception e)
        {
            _logger.LogException(e);
            return null;
        }
    }
}
