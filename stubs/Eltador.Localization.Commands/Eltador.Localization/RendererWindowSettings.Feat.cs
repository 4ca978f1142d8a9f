// Stand-in for the maker's localization: renderer window settings texts (English).
namespace Eltador.Localization;

public static partial class RendererWindowSettings
{
    public static string Window_Title => "Window settings";
}
