// Stand-in for the maker's localization: view management texts (English).
namespace Eltador.Localization;

public static partial class ViewManagement
{
    public static string ModusTitle => "Modus title";
}
