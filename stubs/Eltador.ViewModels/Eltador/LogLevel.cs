// Stand-in for the maker's logging library: severity levels. Alias names share one value.
namespace Eltador;

public enum LogLevel
{
    Verbose = 0,
    Trace = Verbose,
    Diagnostic = Verbose,
    Debug = 1,
    Information = 2,
    Info = Information,
    Warning = 3,
    Warn = Warning,
    Error = 4,
    Fatal = 5,
    Critical = Fatal,
    None = 6,
    Off = None,
}
