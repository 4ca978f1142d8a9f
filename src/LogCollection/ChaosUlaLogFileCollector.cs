using System.Runtime.Versioning;
using Eltador.FileSystem;
using Eltador.Logging.Collection;
using Eltador.ViewModels.Feedback;
using Newtonsoft.Json.Linq;

namespace Eltador.RendererHost.LogCollection;

public class ChaosUlaLogFileCollector : ChaosAppLogFileCollector
{
    const int MaxLogLines = 1000;

    private readonly IFileSystemProvider _fileSystemProvider;

    private readonly IDeletionQueue _deletionQueue;

    private readonly ILogger _logger;

    private readonly string _logDir;

    private readonly string _trimmedLogsDir;

    [SupportedOSPlatform("windows")]
    private static string WindowsLogDir =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Chaos",
            LogSubdir);

    [SupportedOSPlatform("macos")]
    private static string MacLogDir =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".Chaos",
            LogSubdir);

    private static string LogSubdir => Path.Combine("UnifiedLogin", "logs");

    public override string ApplicationName => "Chaos Unified Login";

    public ChaosUlaLogFileCollector(IFileSystemProvider fileSystemProvider, IDeletionQueue deletionQueue, ILogger logger) : base(fileSystemProvider, deletionQueue, logger)
    {
        // Resolved per instance in the constructor, so an unsupported platform throws when the
        // collector is built.
        _logDir = OperatingSystem.IsWindows()
            ? WindowsLogDir
            : OperatingSystem.IsMacOS() || OperatingSystem.IsLinux()
                ? MacLogDir
                : throw new PlatformNotSupportedException();

        // The process id makes the folder name unique per process, so one folder is shared by both
        // merged logs and by repeated calls.
        _trimmedLogsDir = Path.Combine(ApplicationDirectories.Temporary, $"TrimmedUlaLogs_{Environment.ProcessId}");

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

        if (!Directory.Exists(_logDir))
            yield break;

        var ulaLogInfo = MergeAndTrimLog("ula");

        if (ulaLogInfo != null)
            yield return ulaLogInfo;

        var supervisorLogInfo = MergeAndTrimLog("supervisor");

        if (supervisorLogInfo != null)
            yield return supervisorLogInfo;
    }

    /// <summary>
    /// Builds one file from "&lt;name&gt;*.log" files, newest first, keeping at most MaxLogLines
    /// filtered entries in chronological order.
    /// </summary>
    private LogFileData? MergeAndTrimLog(string name)
    {
        var lines = new List<string>();

        // Get the log files in reverse creation order (reverse date)
        foreach (string path in Directory.GetFiles(_logDir, name + "*.log").OrderByDescending(File.GetCreationTime))
        {
            string[] fileLines;

            try
            {
                using var stream = new StreamReader(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                fileLines = stream.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
                continue;
            }

            // Reverse the list, so we can add from the end and preserve the ordering of lines.
            Array.Reverse(fileLines);

            // Insert each file's lines at the beginning of the list.
            for (int i = 0; i < fileLines.Length && lines.Count < MaxLogLines; i++)
            {
                // Try to parse and remove certain entries and also filter entries by date
                try
                {
                    // A parse failure falls through to the catch below, which decides by the
                    // trailing '}'.
                    var jobject = JObject.Parse(fileLines[i]);

                    // Skips GetActiveAccount "no such account" entries; they do not count toward
                    // the line cap.
                    if (jobject.TryGetValue("method", out var method) && method is JValue methodValue &&
                        methodValue.Value is "GetActiveAccount" &&
                        jobject.TryGetValue("error", out var error) && error is JValue errorValue &&
                        errorValue.Value is "no such account")
                    {
                        continue;
                    }

                    // JSON entries without a DateTime timestamp are dropped, not kept.
                    if (jobject.TryGetValue("timestamp", out var timestamp) && timestamp is JValue { Value: DateTime ts })
                    {
                        // Lines run newest first, so the first entry older than the maximum age
                        // ends this file; older files are still read.
                        if (DateTime.UtcNow - ts.ToUniversalTime() > SmartLogFileFilter.MaxFileAge)
                            break;

                        // Lines are taken newest first, so inserting at the front restores
                        // chronological order.
                        lines.Insert(0, fileLines[i]);
                    }
                }
                catch (Exception e)
                {
                    // Keep lines that are not JSON objects, log JSON objects that could not be parsed
                    if (!fileLines[i].EndsWith('}'))
                        lines.Insert(0, fileLines[i]);
                    else
                        _logger.LogException(e, $"Could not parse line '{fileLines[i].ReplaceLineEndings("\\n")}'", LogLevel.Info);
                }
            }

            // continue to the next file in the creation order until MaxLogLines is reached
        }

        // Return the latest MaxLogLines if there are any lines
        if (lines.Count > 0)
        {
            // The file name comes from the name argument, e.g. "ChaosUnifiedLogin_ula.log"; a
            // second call overwrites the earlier file.
            string trimmedFileName = Path.Combine(_trimmedLogsDir, LogFileNamePrefix + "_" + Path.GetFileName(name) + ".log");

            // The folder is created and queued for deletion only once, on first use.
            if (!_fileSystemProvider.DirectoryExists(_trimmedLogsDir))
            {
                // Create and add directory to deletion queue
                _fileSystemProvider.CreateDirectory(_trimmedLogsDir);
                _deletionQueue.AddDirectoryDeletion(_trimmedLogsDir);
            }

            _fileSystemProvider.WriteAllLines(trimmedFileName, lines);

            return new LogFileData(_fileSystemProvider.GetFileInfo(trimmedFileName))
            {
                Application = ApplicationName,
                Category = LogFileCategory.Log,
                Description = "Merged Log File",
            };
        }

        return null;
    }
}
