// Stand-in for the maker's localization: aienhancer texts (English).
namespace Eltador.Localization;

public static partial class AIEnhancer
{
    public static string Error_ImageTooBig_Body => "The image is too large for the AI Enhancer.";
    public static string Error_ImageTooSmall_Body => "The image is too small for the AI Enhancer.";
}
