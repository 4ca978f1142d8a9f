// Stand-in for the maker's localization: panorama texts (English).
namespace Eltador.Localization;

public static partial class Panorama
{
    public static string Export_Title => "Exporting panorama";
}
