// Stand-in for the maker's localization: visual settings texts (English).
namespace Eltador.Localization;

public static partial class VisualSettings
{
    public static string VisualSettings_Title => "Visual settings";
    public static string VisualSettings_Capture_Name => "Capture";
    public static string Rendering_PaperModel_Customization_Title => "Rendering paper model customization";
    public static string Rendering_Camera_Projection_HelpText => "Rendering camera projection";
    public static string Rendering_Camera_Projection_Orthographic_Name => "Rendering camera projection orthographic";
    public static string Rendering_Camera_Projection_Perspective_Name => "Rendering camera projection perspective";
    public static string Rendering_Camera_Projection_TwoPoint_Name => "Rendering camera projection two point";
    public static string VisualSettings_Locked_NoDocument_Body => "Visual settings locked no document";
    public static string VisualSettings_Locked_ProjectInaccessible_Body => "Visual settings locked project inaccessible";
}
