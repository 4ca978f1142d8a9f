// Stand-in for the maker's localization: light management texts (English).
namespace Eltador.Localization;

public static partial class LightManagement
{
    public static string ModusTitle => "Modus title";
}
