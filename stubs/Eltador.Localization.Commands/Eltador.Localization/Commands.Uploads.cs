// Stand-in for the maker's localization: commands texts (English).
namespace Eltador.Localization;

public static partial class Commands
{
    public static string StandaloneExport_Error_Renderer_Body => "The renderer could not export the scene: {0} (error {1}).";
    public static string StandaloneExport_Error_UnknownException_Body => "The export failed: {0}";
    public static string StandaloneExport_FileType_Name => "Standalone program";
    public static string StandaloneExport_HelpText => "Export the scene as a standalone program";
    public static string StandaloneExport_Progress_Compiling_Name => "Building the standalone program";
    public static string StandaloneExport_Progress_Exporting_Name => "Exporting the scene";
    public static string StandaloneExport_Progress_Preparing_Name => "Preparing";
    public static string StandaloneExport_Progress_Title => "Web export";
    public static string StandaloneExport_Title => "Standalone export";
    public static string UploadScene_HelpText => "Upload the scene to the cloud";
    public static string UploadScene_Title => "Upload scene";
}
