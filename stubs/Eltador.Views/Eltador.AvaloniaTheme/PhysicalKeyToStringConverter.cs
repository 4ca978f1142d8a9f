// Stand-in for the maker's UI theme: the label of a physical key. Keys are named by their US
// layout letter or digit, as no keyboard layout is read here.
using Avalonia.Input;

namespace Eltador.AvaloniaTheme;

public static class PhysicalKeyToStringConverter
{
    public static string Convert(PhysicalKey key)
    {
        var name = key.ToString();
        return name.StartsWith("Digit", StringComparison.Ordinal) ? name[5..] : name;
    }
}
