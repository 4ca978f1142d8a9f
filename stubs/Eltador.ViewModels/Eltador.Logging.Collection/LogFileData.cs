// Stand-in for the maker's log-collection library: one collected log file and its labels.
using Eltador.FileSystem;

namespace Eltador.Logging.Collection;

public class LogFileData(IFileInfo file)
{
    public IFileInfo File { get; } = file;

    public string Application { get; init; } = "";

    public string Description { get; init; } = "";

    public LogFileCategory Category { get; init; }
}
