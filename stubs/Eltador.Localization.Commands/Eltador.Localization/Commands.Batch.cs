// Stand-in for the maker's localization: commands texts (English).
namespace Eltador.Localization;

public static partial class Commands
{
    public static string CapturePanorama_Error_Generic_Body => "The panorama could not be captured.";
    public static string CapturePanorama_Mono_HelpText => "Capture a mono panorama of the current view";
    public static string CapturePanorama_Mono_Title => "Capture mono panorama";
    public static string CapturePanorama_Stereo_HelpText => "Capture a stereo panorama of the current view";
    public static string CapturePanorama_Stereo_Title => "Capture stereo panorama";
    public static string Shared_Error_InvalidOperation_Body => "{0} cannot run right now.";
    public static string Shared_Error_ProjectionMode => "{0} is not available in orthographic projection.";
    public static string Shared_Error_ProjectionMode_NotInPerspective => "{0} needs perspective projection.";
    public static string BatchRendering_RestoringWorld_Body => "Restoring the scene";
    public static string RenderImage_Error_FilenameTooLong_Body => "The file name is too long.";
    public static string VraySceneExport_Error_Body => "Some views could not be exported:\n{0}";
    public static string VraySceneExport_HelpText => "Export views as V-Ray scene files";
    public static string VraySceneExport_OutputDir_Title => "Choose the folder for the V-Ray scene files";
    public static string VraySceneExport_Progress_LoadingSceneData_Title => "Loading scene data";
    public static string VraySceneExport_Progress_Title => "Exporting V-Ray scenes";
    public static string VraySceneExport_Title => "Export V-Ray scene";
}
