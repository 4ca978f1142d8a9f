// Stand-in for the maker's localization: Archicad texts (English).
namespace Eltador.Localization;

public static partial class Archicad
{
    public static string LiveUpdatesLost_Body => "The connection to Archicad was lost; live updates have stopped.";
}
