// Stand-in for the maker's localization: Revit texts (English).
namespace Eltador.Localization;

public static partial class Revit
{
    public static string Threading_ApiBlocked_Body => "Revit is busy and does not answer. Close any open dialog in Revit to continue.";
}
