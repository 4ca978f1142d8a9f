// Stand-in for the maker's localization: bim texts (English).
namespace Eltador.Localization;

public static partial class Bim
{
    public static string ShowBimData_Button => "Show BIM data";
}
