/*
 * Reports the notification center's logs in three stages: the install log from the base class, one
 * merged file built from recent per-user logs, and each recent service registration log from a
 * machine-wide folder. Both folders are fixed per platform at type initialization.
 * GetFreshLogsInFolder supplies the age-filtered, newest-first file list for both the merge and
 * the registration logs. The merge writes into a temporary directory handed to the deletion queue,
 * while registration logs are reported in place, one entry per file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using Eltador.FileSystem;
using Eltador.Logging.Collection;
using Eltador.ViewModels.Feedback;

namespace Eltador.RendererHost.LogCollection;

/// <summary>
/// A ChaosNotificationManagerLogFileCollector retrieves all recent log files containing trace logs of the application
/// "Chaos Notification Center".
/// The resulting <see cref="LogFileData"/> is represented by:
/// 1. one merged log file for the application, which aggregates information from the newest recent files in the log directory,
/// 2. one install log file,
/// 3. the recent service registration log files.
/// </summary>
public class ChaosNotificationManagerLogFileCollector : ChaosAppLogFileCollector
{
    /// <summary>
    /// Lower bound for merged lines before older files stop being read; whole files are kept, so
    /// the result can exceed it.
    /// </summary>
    private const int MaxLogLines = 1000;

    /// <summary>
    /// Own references to the injected services, because the base class keeps its fields private.
    /// </summary>
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly IDeletionQueue _deletionQueue;
    private readonly ILogger _logger;

    public override string ApplicationName => "Chaos Notification Center";

    [SupportedOSPlatform("windows")]
    private static string WindowsLogDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Chaos", "NotificationCenter", "Logs");

    [SupportedOSPlatform("macos")]
    private static string MacLogDir =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Logs", "Chaos", "NotificationCenter");


    private static readonly string LogDir =
        OperatingSystem.IsWindows()
            ? WindowsLogDir
            : OperatingSystem.IsMacOS() || OperatingSystem.IsLinux()
                ? MacLogDir
                : throw new PlatformNotSupportedException();

    [SupportedOSPlatform("windows")]
    private static string WindowsServiceRegistrationLogDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Chaos", "NotificationCenter", "Logs");

    [SupportedOSPlatform("macos")]
    private static string MacServiceRegistrationLogDir => Path.Combine("/Library", "Logs", "Chaos", "NotificationCenter");

    /// <summary>
    /// Evaluated at type initialization together with LogDir; on other platforms the throw makes
    /// the type fail to initialize.
    /// </summary>
    private static readonly string ServiceRegistrationLogDir =
        OperatingSystem.IsWindows()
            ? WindowsServiceRegistrationLogDir
            : OperatingSystem.IsMacOS() || OperatingSystem.IsLinux()
                ? MacServiceRegistrationLogDir
                : throw new PlatformNotSupportedException();

    public ChaosNotificationManagerLogFileCollector(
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

        // A missing per-user folder skips only the merged file; registration logs are still
        // checked afterwards.
        if (Directory.Exists(LogDir))
        {
            var mergedLogFile = MergeLogFiles();
            if (mergedLogFile != null) // don't produce an entry if we can't generate a merged log file since it'd be confusing
            {
                yield return mergedLogFile;
            }
        }

        foreach (var logData in GetServiceRegistrationLogFiles())
        {
            yield return logData;
        }
    }

    /// <summary>
    /// Lazily yields one entry per fresh file in the registration folder, newest first, without
    /// copying anything.
    /// </summary>
    private IEnumerable<LogFileData> GetServiceRegistrationLogFiles()
    {
        if (!Directory.Exists(ServiceRegistrationLogDir))
        {
            yield break;
        }

        foreach (var logFile in GetFreshLogsInFolder(ServiceRegistrationLogDir))
        {
            yield return new LogFileData(_fileSystemProvider.GetFileInfo(logFile))
            {
                Application = ApplicationName,
                Description = "Service Registration Log File",
                Category = LogFileCategory.Basic
            };
        }
    }

    /// <summary>
    /// Combines the newest log files into a single file 'ChaosNotificationCenter.log' until at least <see cref="MaxLogLines"/> lines are collected.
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
            // Newest first, so the loop below reads backward in time.
            var files = GetFreshLogsInFolder(LogDir);
            var logFile = Path.Combine(tempDir, LogFileNamePrefix + ".log");

            foreach (var fileName in files)
            {
                string[] lines;
                try
                {
                    // Shared read access lets files that are still open for writing be read;
                    // unreadable files are logged and skipped, and blank lines are dropped.
                    using var fS = new StreamReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                    lines = fS.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                }
                catch (Exception e)
                {
                    _logger.LogException(e);
                    continue;
                }
                // Prepending puts each older file's lines before the newer lines already
                // collected, so the merged file reads oldest to newest.
                linesToKeep.InsertRange(0, lines);
                // Example: the newest file has 400 lines, the next 500 and the next 300. The
                // running totals are 400, 900 and 1200, so the loop stops after the third file
                // with 1200 lines.
                if (linesToKeep.Count >= MaxLogLines)
                {
                    break;
                }
            }

            // Written even when no lines were collected, which yields an empty merged file.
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
            // A failure in creating the temporary directory, listing or writing drops only the
            // merged entry; enumeration then continues with the registration logs.
            _logger.LogException(e);
            return null;
        }
    }

    /// <summary>
    /// Directory.GetFiles runs when this is called, while the creation-time age filter against
    /// SmartLogFileFilter.MaxFileAge and the newest-first sort run when the result is first
    /// enumerated.
    /// </summary>
    private static IOrderedEnumerable<string> GetFreshLogsInFolder(string folderPath) =>
        Directory.GetFiles(folderPath)
            .Where(file => (DateTime.UtcNow - File.GetCreationTimeUtc(file)) < SmartLogFileFilter.MaxFileAge)
            .OrderByDescending(File.GetCreationTimeUtc);
}
