// Stand-in for the maker's registry library: the registry roots.
namespace Eltador.Registry;

public interface IRegistryProvider
{
    IRegistryKey GetCurrentUser();

    IRegistryKey GetLocalMachine();
}
