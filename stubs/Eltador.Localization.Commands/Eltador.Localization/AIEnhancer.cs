// Stand-in for the maker's localization: AI enhancer texts (English).
namespace Eltador.Localization;

public static partial class AIEnhancer
{
    public static string Rendering_Progress_Title => "Rendering for the AI enhancer";
}
