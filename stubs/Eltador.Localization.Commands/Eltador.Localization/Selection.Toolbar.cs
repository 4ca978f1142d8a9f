// Stand-in for the maker's localization: selection texts (English).
namespace Eltador.Localization;

public static partial class Selection
{
    public static string Selection_Hotkey => "Selection";
    public static string Selection_HelpText => "Select objects in the scene.";
}
