// Stand-in for the maker's localization: renderer window settings texts (English).
namespace Eltador.Localization;

public static partial class RendererWindowSettings
{
    public static string Customisation_Icon => "Custom icon";
    public static string Customisation_LoadingScreen => "Custom loading screen";
    public static string Customisation_Overlay => "Custom overlay";
}
