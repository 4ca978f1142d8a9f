// Stand-in for the maker's localization: site context texts (English).
namespace Eltador.Localization;

public static class SiteContext
{
    public static string ModusTitle => "Modus title";
}
