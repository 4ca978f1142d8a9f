// Stand-in for the maker's log-collection library: the log files one application leaves in a folder.
using Eltador.FileSystem;

namespace Eltador.Logging.Collection;

public abstract class FolderLogFileCollector(string application, string folder) : ILogFileCollector
{
    public IEnumerable<LogFileData> GetAvailableLogFiles() =>
        Directory.Exists(folder)
            ? Directory.EnumerateFiles(folder, "*.log").Order()
                .Select(f => new LogFileData(new NativeFileInfo(new FileInfo(f))) { Application = application, Category = LogFileCategory.Log })
            : [];

    protected static string Home(params string[] parts) =>
        Path.Combine([Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), .. parts]);

    protected static string LocalAppData(params string[] parts) =>
        Path.Combine([Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), .. parts]);
}
