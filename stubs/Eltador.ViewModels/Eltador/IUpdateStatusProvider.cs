// Stand-in for the maker's core library: checks for a newer version of the program.
namespace Eltador;

public interface IUpdateStatusProvider
{
    /// <summary>True when an update is available (and was offered to the user).</summary>
    Task<bool> CheckForUpdatesAsync();
}
