// Stand-in for the maker's localization: the product's own texts (English).
namespace Eltador.Localization;

public static partial class Eltador
{
    public static string Eltador_Settings_Rendering_HelpText => "Renderer window settings";
}
