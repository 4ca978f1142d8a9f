// Stand-in for the maker's localization: visual settings texts (English).
namespace Eltador.Localization;

public static partial class VisualSettings
{
    public static string VisualSettings_Title => "Visual settings";
    public static string VisualSettings_Capture_Name => "Capture";
    public static string Rendering_PaperModel_Customization_Title => "Rendering paper model customization";
}
