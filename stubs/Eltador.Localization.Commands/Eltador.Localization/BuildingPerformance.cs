// Stand-in for the maker's localization: building performance texts (English).
namespace Eltador.Localization;

public static partial class BuildingPerformance
{
    public static string ModusTitle => "Modus title";
}
