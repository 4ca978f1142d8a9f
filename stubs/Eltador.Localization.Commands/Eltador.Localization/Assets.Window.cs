// Stand-in for the maker's localization: asset texts (English).
namespace Eltador.Localization;

public static partial class Assets
{
    public static string Edit_SelectAllAssetsOfTheSameKind_Button => "Select all {0}";
}
