// Stand-in for the Chaos Eris UI library: keys of the library's own icons.
namespace Chaos.Eris.Avalonia;

public enum IconKeys
{
    ChevronDown,
}
