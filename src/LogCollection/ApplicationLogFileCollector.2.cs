/*
 * Lists an application's log files across every logs directory. For each directory from
 * IApplicationDirectories it looks in the subfolder named after Application, keeps files named
 * "<Application>_*.log", and yields one LogFileData per match. Subclasses supply Application and
 * may override GetUpdatedFileInfo.
 */
using Eltador.FileSystem;
using Eltador.Logging.Collection;

namespace Eltador.RendererHost.LogCollection;

public abstract class ApplicationLogFileCollector(IFileSystemProvider fileSystemProvider, IApplicationDirectories applicationDirectories) : ILogFileCollector
{
    private readonly IApplicationDirectories _applicationDirectories = applicationDirectories;
    protected readonly IFileSystemProvider FileSystemProvider = fileSystemProvider;
    protected abstract string Application { get; }

    public IEnumerable<LogFileData> GetAvailableLogFiles()
    {
        foreach (string logsDir in _applicationDirectories.GetLogsDirectories())
        {
            string appLogDir = Path.Combine(logsDir, Application);

            // Logs directories without this application's subfolder are skipped rather than
            // failing the enumeration.
            if (!FileSystemProvider.DirectoryExists(appLogDir))
                continue;

            IFileInfo[] availableLogFiles = FileSystemProvider.GetDirectoryInfo(appLogDir).GetFiles();

            foreach (IFileInfo file in availableLogFiles)
            {
                // Both checks ignore case. With Application "App", "app_1.LOG" is kept, while
                // "App.log" and "App_1.txt" are dropped.
                if (!file.Name.StartsWith(Application + "_", StringComparison.InvariantCultureIgnoreCase) ||
                    !file.Name.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase))
                    continue;

                // Zero-length files go through the GetUpdatedFileInfo hook, which may return
                // fresher file information; the base version hands back the same object.
                IFileInfo fileInfo = file.Length == 0 ? GetUpdatedFileInfo(file) : file;

                yield return new LogFileData(fileInfo) { Application = Application, Description = "Log File", Category = LogFileCategory.Log };
            }
        }
    }

    protected virtual IFileInfo GetUpdatedFileInfo(IFileInfo file)
    {
        return file;
    }
}
