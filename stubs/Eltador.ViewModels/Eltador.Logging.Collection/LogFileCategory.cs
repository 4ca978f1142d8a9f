// Stand-in for the maker's log-collection library: what kind of file a collected log is.
namespace Eltador.Logging.Collection;

public enum LogFileCategory
{
    Basic,
    Log,
    Crash,
    Backtrace,
}
