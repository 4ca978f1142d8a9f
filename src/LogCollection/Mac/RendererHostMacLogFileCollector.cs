/*
 * Lists renderer crash reports (.ips) and diagnostic reports (.diag) for two file-name prefixes.
 * It searches the user and system DiagnosticReports folders and their Retired subfolders. Crash
 * reports pass through MacCrashReportParser so each entry carries the crashing app's name and
 * version, and files that fail parsing are left out. Results are built lazily: folder existence is
 * checked when GetAvailableLogFiles is called, but folders are only listed and files parsed when
 * the caller enumerates.
 */
using System.Runtime.Versioning;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Logging.Collection;

namespace Eltador.RendererHost.LogCollection.Mac;

[SupportedOSPlatform("macos")]
public sealed class RendererHostMacLogFileCollector : ILogFileCollector
{
    private readonly IFileSystemProvider _filesystem;
    private readonly MacCrashReportParser _macCrashReportParser;

    /// <summary>
    /// Contains all diagnostic reports (.ips, .diag) and crash dumps (.crash;
    /// valid until and including macOS Monterey 12 is released).
    /// </summary>
    public static string UserDiagnosticReportsPath =>
        Path.Combine(SpecialPaths.UserHomeDirectory, "Library", "Logs", "DiagnosticReports");

    /// <summary>
    /// If diagnostic reports (.ips, .diag) grow over a certain size, they
    /// will be moved over to this directory, system wide.
    /// </summary>
    public static string UserDiagnosticRetiredReportsPath => Path.Combine(UserDiagnosticReportsPath, "Retired");

    /// <summary>
    /// Contains all non-user diagnostic reports (.ips, .diag) and crash dumps
    /// (.crash; valid until and including macOS Monterey 12 is released).
    /// </summary>
    public static string SystemDiagnosticReportsPath =>
        Path.Combine("/", "Library", "Logs", "DiagnosticReports");

    /// <summary>
    /// If non-user diagnostic reports (.ips, .diag) grow over a certain
    /// size, they will be moved over to this directory.
    /// </summary>
    public static string SystemDiagnosticRetiredReportsPath => Path.Combine(SystemDiagnosticReportsPath, "Retired");

    public RendererHostMacLogFileCollector(IFileSystemProvider filesystem, MacCrashReportParser crashReportParser)
    {
        _filesystem = filesystem;
        _macCrashReportParser = crashReportParser;
    }

    /// <summary>
    /// Results are ordered by prefix, then by folder, then crashes before diagnostics. A gpuEvent
    /// file name does not start with Eltador.Renderer, so the two prefixes never match the same
    /// file and nothing appears twice.
    /// </summary>
    public IEnumerable<LogFileData> GetAvailableLogFiles() => GetPlatformSpecificLogFiles("Eltador.Renderer")
        .Concat(GetPlatformSpecificLogFiles("gpuEvent-Eltador.Renderer"));

    /// <summary>
    /// Checks the four folders in a fixed order and chains the reports of those that exist at call
    /// time. A missing folder contributes nothing.
    /// </summary>
    private IEnumerable<LogFileData> GetPlatformSpecificLogFiles(string prefix)
    {
        IEnumerable<LogFileData> logFiles = [];
        if (_filesystem.DirectoryExists(UserDiagnosticReportsPath))
        {
            logFiles = logFiles.Concat(GetCrashReports(UserDiagnosticReportsPath, prefix))
                .Concat(GetDiagnosticReports(UserDiagnosticReportsPath, prefix));
        }

        if (_filesystem.DirectoryExists(UserDiagnosticRetiredReportsPath))
        {
            logFiles = logFiles.Concat(GetCrashReports(UserDiagnosticRetiredReportsPath, prefix))
                .Concat(GetDiagnosticReports(UserDiagnosticRetiredReportsPath, prefix));
        }

        if (_filesystem.DirectoryExists(SystemDiagnosticReportsPath))
        {
            logFiles = logFiles.Concat(GetCrashReports(SystemDiagnosticReportsPath, prefix))
                .Concat(GetDiagnosticReports(SystemDiagnosticReportsPath, prefix));
        }

        if (_filesystem.DirectoryExists(SystemDiagnosticRetiredReportsPath))
        {
            logFiles = logFiles.Concat(GetCrashReports(SystemDiagnosticRetiredReportsPath, prefix))
                .Concat(GetDiagnosticReports(SystemDiagnosticRetiredReportsPath, prefix));
        }

        return logFiles;
    }

    private IEnumerable<LogFileData> GetCrashReports(string reportsPath, string prefix)
    {
        foreach (var (parsedCrashReport, crashReport) in EnumerateCrashReports(reportsPath, prefix))
        {
            // The Application label comes from the report metadata: app_name A and app_version B
            // give "A B". A missing field becomes an empty string in the concatenation.
            yield return new LogFileData(crashReport)
            {
                Application = parsedCrashReport.AppName + " " + parsedCrashReport.AppVersion,
                Description = $"{AppName} Crash Dump",
                Category = LogFileCategory.Crash
            };
        }
    }

    private IEnumerable<LogFileData> GetDiagnosticReports(string reportsPath, string prefix)
    {
        foreach (var diagnosticReport in _filesystem.GetDirectoryInfo(reportsPath).GetFiles())
        {
            // Both checks ignore case, so a file named eltador.renderer_x.DIAG matches the first
            // prefix.
            if (diagnosticReport.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) &&
                diagnosticReport.Name.EndsWith(".diag", StringComparison.OrdinalIgnoreCase))
            {
                yield return new LogFileData(diagnosticReport)
                {
                    Application = AppName ?? "",
                    Description = $"{AppName} Diagnostic Report",
                    Category = LogFileCategory.Backtrace
                };
            }
        }
    }

    private IEnumerable<(MacCrashReportParser.CrashReportParsedData CrashData, IFileInfo CrashReport)> EnumerateCrashReports(
        string reportsPath, string prefix)
    {
        foreach (var crashReport in _filesystem.GetDirectoryInfo(reportsPath).GetFiles())
        {
            // The name checks come first, and && short-circuits, so the parser only opens files
            // whose names already match.
            if (crashReport.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) &&
                crashReport.Name.EndsWith(".ips", StringComparison.OrdinalIgnoreCase) &&
                _macCrashReportParser.TryParseIpsReport(crashReport.FullName, out var parsedData))
            {
                yield return (parsedData, crashReport);
            }
        }
    }

    /// <summary>
    /// Holds the name of the assembly containing RendererHostModule, used in labels. It may be
    /// null, and interpolating null yields an empty string.
    /// </summary>
    private static readonly string? AppName = typeof(RendererHostModule).Assembly.GetName().Name;
}
