// Stand-in for the maker's registry library: one open registry key.
namespace Eltador.Registry;

public interface IRegistryKey : IDisposable
{
    bool TryOpenSubKey(string name, out IRegistryKey? subKey);

    object? GetValue(string name);

    string[] GetSubKeyNames();

    string[] GetValueNames();
}
