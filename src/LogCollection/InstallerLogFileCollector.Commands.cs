/*
 * Finds installer command logs in the system temp folder by their timestamped names and keeps
 * those younger than the feedback age limit. It then concatenates them into one file, handed on as
 * a log entry.
 */
using Eltador.FileSystem;
using Eltador.Logging.Collection;
using Eltador.ViewModels.Feedback;

namespace Eltador.RendererHost.LogCollection;

public sealed partial class InstallerLogFileCollector
{
    /// <summary>
    /// Each ? matches exactly one character, so only names with the full date and time stamp match.
    /// </summary>
    private const string CommandsLogFilePattern = "installer_commands_????_??_??_??_??_??.log";

    /// <summary>
    /// Joins the fresh installer command logs, oldest first, into one file in a temporary folder
    /// that the deletion queue removes; null when there are none or merging fails.
    /// </summary>
    private LogFileData? MergeCommandsLogFiles()
    {
        try
        {
            var files = Directory.GetFiles(TempPath.GetTempPath(), CommandsLogFilePattern)
                .Where(file => DateTime.UtcNow - File.GetCreationTimeUtc(file) < SmartLogFileFilter.MaxFileAge)
                .OrderBy(File.GetCreationTimeUtc)
                .ToList();
            // Returning here means no empty folder or merged file is created.
            if (files.Count == 0)
            {
                return null;
            }

            var tempDir = Path.Combine(_applicationDirectories.Temporary, Path.GetRandomFileName());
            _fileSystemProvider.CreateDirectory(tempDir);
            // Queued right after creation, so the folder is removed even if writing the merged
            // file fails.
            _deletionQueue.AddDirectoryDeletion(tempDir);
            var mergedFile = Path.Combine(tempDir, "EltadorInstaller_commands.log");
            _fileSystemProvider.WriteAllLines(mergedFile, files.SelectMany(File.ReadLines).ToList());

            return new LogFileData(_fileSystemProvider.GetFileInfo(mergedFile))
            {
                Application = Application,
                Description = "Installer Commands Log File",
                Category = LogFileCategory.Log
            };
        }
        catch (Exception e)
        {
            // Any failure, such as a file vanishing between listing and reading, is logged and the
            // merged log is left out.
            _logger.LogException(e);
            return null;
        }
    }
}
