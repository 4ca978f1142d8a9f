// Stand-in for the maker's execution library: starts other programs (and opens links).
using System.Diagnostics;

namespace Eltador.Execution;

public interface IProcessProvider
{
    Process? Start(ProcessStartInfo startInfo);
}
