/*
 * Reports the cloud client's install log (from the base class), followed by one merged file built
 * from its recent logs. The log directory is fixed per platform at type initialization.
 * MergeLogFiles reads the fresh files newest first and prepends each file's lines so the result
 * reads oldest to newest. It writes the lines into a temporary directory that the deletion queue
 * removes later and returns a single entry. Any failure during merging is logged and produces no
 * merged entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using Eltador.Common;
using Eltador.FileSystem;
using Eltador.Logging.Collection;
using Eltador.ViewModels.Feedback;

namespace Eltador.RendererHost.LogCollection;

/// <summary>
/// A ChaosCloudClientLogFileCollector retrieves all recent log files containing trace logs of the application "Chaos Cloud Client".
/// If available, it also retrieves the install log file.
/// The resulting <see cref="LogFileData"/> is
/// represented by one merged log file for the application (which aggregates information from the newest recent files in the log directory,
/// and one install log file).
/// </summary>
public class ChaosCloudClientLogFileCollector : ChaosAppLogFileCollector
{
    /// <summary>
    /// Lower bound, not a cap: reading stops after the file that brings the count to this value or
    /// more.
    /// </summary>
    private const int MaxLogLines = 1000;

    /// <summary>
    /// The base class keeps its copies private, so this class holds its own references to the same
    /// injected instances.
    /// </summary>
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly IDeletionQueue _deletionQueue;
    private readonly ILogger _logger;

    [SupportedOSPlatform("windows")]
    private static string WindowsLogDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ccloud", "log");

    [SupportedOSPlatform("macos")]
    private static string MacLogDir =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support", "Chaos", "ccloud", "log");

    /// <summary>
    /// Evaluated once when the type is initialized; on platforms other than Windows and macOS the
    /// throw surfaces as a TypeInitializationException on first use of the class.
    /// </summary>
    private static readonly string LogDir =
        OperatingSystem.IsWindows()
            ? WindowsLogDir
            : OperatingSystem.IsMacOS() || OperatingSystem.IsLinux()
                ? MacLogDir
                : throw new PlatformNotSupportedException();

    public override string ApplicationName => "Chaos Cloud Client";

    public ChaosCloudClientLogFileCollector(
        IFileSystemProvider fileSystemProvider, IDeletionQueue deletionQueue, ILogger logger)
        : base(fileSystemProvider, deletionQueue, logger)
    {
        _fileSystemProvider = fileSystemProvider;
        _deletionQueue = deletionQueue;
        _logger = logger;
    }

    public override IEnumerable<LogFileData> GetAvailableLogFiles()
    {
        foreach (var fileData in base.GetAvailableLogFiles())
        {
            yield return fileData;
        }

        // When the directory is missing, only the install log entry (if any) is produced.
        if (!Directory.Exists(LogDir))
        {
            yield break;
        }

        var mergedLogFile = MergeLogFiles();
        if (mergedLogFile != null) // don't produce an entry if we can't generate a merged log file since it'd be confusing
        {
            yield return mergedLogFile;
        }
    }

    /// <summary>
    /// Combines the newest log files into a single file 'ChaosCloudClient.log' until at least <see cref="MaxLogLines"/> lines are collected.
    /// </summary>
    private LogFileData? MergeLogFiles()
    {
        try
        {
            var linesToKeep = new List<string>();
            var tempDir = Path.Combine(ApplicationDirectories.Temporary, Path.GetRandomFileName());
            _fileSystemProvider.DeleteDirectoryIfExists(tempDir);
            _fileSystemProvider.CreateDirectory(tempDir);
            _deletionQueue.AddDirectoryDeletion(tempDir);
            // Keeps files created less than SmartLogFileFilter.MaxFileAge ago, newest first, so
            // the loop walks back in time; the age check and sort run when the loop begins, inside
            // this try.
            var files = Directory.GetFiles(LogDir)
                .Where(file => (DateTime.UtcNow - File.GetCreationTimeUtc(file)) < SmartLogFileFilter.MaxFileAge)
                .OrderByDescending(File.GetCreationTimeUtc);
            var logFile = Path.Combine(tempDir, LogFileNamePrefix + ".log"); // file can't start with an underscore

            foreach (var fileName in files)
            {
                string[] lines;
                try
                {
                    // FileShare.ReadWrite lets a file be read while it is still open for writing;
                    // a file that can't be read is logged and skipped without stopping the merge,
                    // and blank lines are dropped.
                    using var fS = new StreamReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                    lines = fS.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                }
                catch (Exception e)
                {
                    _logger.LogException(e);
                    continue;
                }
                // Inserting at index 0 places each older file's lines before the newer lines
                // already kept, keeping chronological order.
                linesToKeep.InsertRange(0, lines);
                // Whole files are kept. With files of 600 and 700 lines, newest first, the count
                // is 600 (still under 1000), then 1300, and the loop stops with 1300 lines.
                if (linesToKeep.Count >= MaxLogLines)
                {
                    break;
                }
            }

            // With no fresh files this still writes an empty merged file and reports it.
            _fileSystemProvider.WriteAllLines(logFile, linesToKeep);

            return new LogFileData(_fileSystemProvider.GetFileInfo(logFile))
            {
                Application = ApplicationName,
                Description = "Merged Log File",
                Category = LogFileCategory.Basic
            };
        }
        catch (Exception e)
        {
            _logger.LogException(e);
            return null;
        }
    }
}
