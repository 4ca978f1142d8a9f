// Stand-in for the maker's settings library: limits of settings that depend on the language (none
// differ between the languages shipped here, so only the language is kept).
using System.Globalization;

namespace Eltador.EltadorSettings.Localization;

public static class CultureSpecificPropertyConstraints
{
    public static CultureInfo? Culture { get; private set; }

    public static void Apply(CultureInfo culture) => Culture = culture;
}
