// Stand-in for the maker's localization: miscellaneous texts (English).
namespace Eltador.Localization;

public static partial class Miscellaneous
{
    public static string Beta_Text => "Beta";
    public static string Untitled_Name => "Untitled";
}
