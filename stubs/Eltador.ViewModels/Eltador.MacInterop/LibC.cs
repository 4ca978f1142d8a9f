// Stand-in for the maker's macOS interop library: the libc calls the program makes, answered
// without native calls (the parent process id is read from /proc where the system has it).
namespace Eltador.MacInterop;

public static class LibC
{
    /// <summary>The parent's process id, or 0 where the system does not tell it.</summary>
    public static int GetParentProcessId()
    {
        const string stat = "/proc/self/stat";
        if (!File.Exists(stat))
            return 0;

        // The fields after the command name (which is in parentheses) are: state, parent id, ...
        var text = File.ReadAllText(stat);
        var fields = text[(text.LastIndexOf(')') + 2)..].Split(' ');
        return int.TryParse(fields[1], out var parentId) ? parentId : 0;
    }
}
