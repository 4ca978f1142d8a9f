// Stand-in for the maker's localization: feedback and error report texts (English).
namespace Eltador.Localization;

public static partial class Feedback
{
    public static string StartupError_Feedback_Title => "Startup error";
    public static string StartupError_Feedback_Body => "Eltador could not start. Please send us feedback so we can look into it.";
    public static string ExportError_Title => "Export error";
    public static string ExportError_Body => "The document could not be exported to the renderer.";
}
