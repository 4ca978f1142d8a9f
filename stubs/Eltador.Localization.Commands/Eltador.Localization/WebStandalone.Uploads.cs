// Stand-in for the maker's localization: web standalone texts (English).
namespace Eltador.Localization;

public static partial class WebStandalone
{
    public static string Export_Progress_Title => "Web export";
    public static string Upload_GenericError_Body => "The upload failed.";
    public static string Upload_Progress_Name => "Uploading";
    public static string Upload_TooBig_Body => "The export needs about {0} MB, more than the {1} MB that upload safely. Upload anyway?";
    public static string WebExport_HelpText => "Export the scene for the web and upload it";
    public static string WebExport_Progess_Packaging_Name => "Packaging";
    public static string WebExport_Progess_Preparing_Name => "Preparing";
    public static string WebExport_Title => "Web export";
}
