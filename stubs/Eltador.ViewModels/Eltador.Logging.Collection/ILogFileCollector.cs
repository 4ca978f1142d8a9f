// Stand-in for the maker's log-collection library: a source of log files for a feedback report.
namespace Eltador.Logging.Collection;

public interface ILogFileCollector
{
    IEnumerable<LogFileData> GetAvailableLogFiles();
}
