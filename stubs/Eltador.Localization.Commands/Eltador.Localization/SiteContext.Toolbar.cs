// Stand-in for the maker's localization: site context texts (English).
namespace Eltador.Localization;

public static partial class SiteContext
{
    public static string HideSelection_Button => "Hide selection";
}
