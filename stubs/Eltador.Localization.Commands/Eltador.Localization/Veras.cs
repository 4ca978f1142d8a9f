// Stand-in for the maker's localization: external AI render texts (English).
namespace Eltador.Localization;

public static partial class Veras
{
    public static string Rendering_Progress_Title => "Rendering for the AI render window";
}
