/*
 * Builds the list of an application's own log files by searching every known logs root for a
 * subfolder named after the application. Within that subfolder it keeps only files named
 * "{Application}_*.log", matched case-insensitively. Each match becomes a Basic entry, and the
 * results are produced lazily as the caller enumerates. Derived classes supply Application and may
 * override GetUpdatedFileInfo, which is called only for empty files.
 */
using System.Collections.Generic;
using System.IO;
using Eltador.FileSystem;
using Eltador.Logging.Collection;

#nullable enable

namespace Eltador.RendererHost.LogCollection;

/// <summary>
/// Base class for collecting log files from Eltador applications with a standard naming convention (e.g., FragmentTool, ScriptReopener, RendererHost).
/// Collects logs <c>{ApplicationName}_*.log</c> from a known logs folder.
/// Note: <see cref="ApplicationDirectories.Logs"/> only contains per-user logs, hence the iteration over all potential log folders from <see cref="IApplicationDirectories.GetLogsDirectories"/>.
/// </summary>
public abstract class ApplicationLogFileCollector : ILogFileCollector
{
    private readonly IApplicationDirectories _applicationDirectories;
    protected readonly IFileSystemProvider FileSystemProvider;

    public ApplicationLogFileCollector(IFileSystemProvider fileSystemProvider, IApplicationDirectories applicationDirectories)
    {
        FileSystemProvider = fileSystemProvider;
        _applicationDirectories = applicationDirectories;
    }

    /// <summary>
    /// Used both as the subfolder name under each logs root and as the required file-name prefix,
    /// so a derived class sets both with one value.
    /// </summary>
    protected abstract string Application { get; }

    public IEnumerable<LogFileData> GetAvailableLogFiles()
    {
        // Each root from GetLogsDirectories is probed in turn, so one application can yield files
        // from several roots; roots without the subfolder are skipped.
        foreach (var logsDir in _applicationDirectories.GetLogsDirectories())
        {
            var applicationLogsDir = Path.Combine(logsDir, Application);
            if (FileSystemProvider.DirectoryExists(applicationLogsDir))
            {
                var files = FileSystemProvider.GetDirectoryInfo(applicationLogsDir).GetFiles();
                foreach (var file in files)
                {
                    // With Application "FragmentTool", "FragmentTool_2.log" and
                    // "fragmenttool_a.LOG" pass; "FragmentTool.log" (no underscore) and
                    // "FragmentTool_2.txt" are skipped.
                    if (!file.Name.StartsWith($"{Application}_", System.StringComparison.OrdinalIgnoreCase) ||
                        !file.Name.EndsWith(".log", System.StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Only zero-length files are handed to GetUpdatedFileInfo so a derived class
                    // can substitute other file info; the default returns the same object, so by
                    // default every matching file is reported as found.
                    var updatedFile = file.Length == 0 ? GetUpdatedFileInfo(file) : file;

                    yield return new LogFileData(updatedFile)
                    {
                        Application = Application,
                        Description = "Log File",
                        Category = LogFileCategory.Basic,
                    };
                }
            }
        }
    }

    /// <summary>
    /// Allows implementing classes to modify / replace log file info.
    /// </summary>
    protected virtual IFileInfo GetUpdatedFileInfo(IFileInfo file) => file;
}
