// Stand-in for the maker's registry library: the Windows registry. Elsewhere it is an empty
// registry, in which no key can be opened.
using Microsoft.Win32;

namespace Eltador.Registry;

public class NativeRegistryProvider : IRegistryProvider
{
    public IRegistryKey GetCurrentUser() => new Key(OperatingSystem.IsWindows() ? Microsoft.Win32.Registry.CurrentUser : null);

    public IRegistryKey GetLocalMachine() => new Key(OperatingSystem.IsWindows() ? Microsoft.Win32.Registry.LocalMachine : null);

    private sealed class Key(RegistryKey? key) : IRegistryKey
    {
        public bool TryOpenSubKey(string name, out IRegistryKey? subKey)
        {
            var opened = OperatingSystem.IsWindows() ? key?.OpenSubKey(name) : null;
            subKey = opened is null ? null : new Key(opened);
            return opened is not null;
        }

        public object? GetValue(string name) => OperatingSystem.IsWindows() ? key?.GetValue(name) : null;

        public string[] GetSubKeyNames() => OperatingSystem.IsWindows() ? key?.GetSubKeyNames() ?? [] : [];

        public string[] GetValueNames() => OperatingSystem.IsWindows() ? key?.GetValueNames() ?? [] : [];

        public void Dispose()
        {
            if (OperatingSystem.IsWindows())
            {
                key?.Dispose();
            }
        }
    }
}
