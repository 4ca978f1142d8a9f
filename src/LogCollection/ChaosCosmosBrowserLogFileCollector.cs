/*
 * Reports the Cosmos browser's install log (through the base class) and its single log file,
 * cb.log. The per-user location is preferred, with a legacy shared location as the fallback.
 * Unlike the merged logs of the other collectors, cb.log is reported where it lies rather than
 * copied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Versioning;
using Eltador.FileSystem;
using Eltador.Logging.Collection;

namespace Eltador.RendererHost.LogCollection;

/// <summary>
/// A ChaosCosmosBrowserLogFileCollector retrieves the log file 'cb.log' of the application "Chaos Cosmos Browser" and optionally the install log file.
/// The resulting <see cref="LogFileData"/> is
/// represented by the log file for the application (which aggregates information from all prior application
/// instances) and optionally an install log file.
/// </summary>
public class ChaosCosmosBrowserLogFileCollector : ChaosAppLogFileCollector
{
    /// <summary>
    /// Own reference to the injected provider, since the base class keeps its field private.
    /// </summary>
    private readonly IFileSystemProvider _fileSystemProvider;

    [SupportedOSPlatform("windows")]
    private static string WindowsLogDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Chaos", "Cosmos", "Logs");

    [SupportedOSPlatform("macos")]
    private static string MacLogDir =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support", "Chaos", "Cosmos", "Logs");

    /// <summary>
    /// Resolved once at type initialization; other platforms throw, which makes the type fail to
    /// initialize there.
    /// </summary>
    private static readonly string LogDir =
        OperatingSystem.IsWindows()
            ? WindowsLogDir
            : OperatingSystem.IsMacOS() || OperatingSystem.IsLinux()
                ? MacLogDir
                : throw new PlatformNotSupportedException();

    private static string LogFile =>
        Path.Combine(LogDir, "cb.log");

    /// <summary>
    /// Shared location (common program files on Windows, /Library on macOS) that is consulted only
    /// when the per-user cb.log is absent.
    /// </summary>
    private static string LegacyLogFile =>
        OperatingSystem.IsWindows()
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "Chaos", "Cosmos", "cb.log")
            : OperatingSystem.IsMacOS() || OperatingSystem.IsLinux()
                ? Path.Combine("/Library", "Chaos", "Cosmos", "cb.log")
                : throw new PlatformNotSupportedException();

    public override string ApplicationName => "Chaos Cosmos Browser";

    public ChaosCosmosBrowserLogFileCollector(
        IFileSystemProvider fileSystemProvider, IDeletionQueue deletionQueue, ILogger logger)
        : base(fileSystemProvider, deletionQueue, logger)
    {
        _fileSystemProvider = fileSystemProvider;
    }

    public override IEnumerable<LogFileData> GetAvailableLogFiles()
    {
        foreach (var fileData in base.GetAvailableLogFiles())
        {
            yield return fileData;
        }

        // At most one file is reported; when both exist, the per-user cb.log wins over the legacy
        // copy.
        var logFilePath = _fileSystemProvider.Exists(LogFile)
            ? LogFile
            : _fileSystemProvider.Exists(LegacyLogFile)
                ? LegacyLogFile
                : null;

        if (_fileSystemProvider.Exists(logFilePath))
        {
            // The entry wraps the file in place; no temporary copy or deletion queue is involved,
            // unlike the install log.
            yield return new LogFileData(_fileSystemProvider.GetFileInfo(logFilePath))
            {
                Application = ApplicationName,
                Description = "Log File",
                Category = LogFileCategory.Basic
            };
        }
    }
}
