// Stand-in for the maker's localization: feedback texts (English).
namespace Eltador.Localization;

public static partial class Feedback
{
    public static string Feedback_OpenSystemSettings_Button => "Feedback open system settings button";
    public static string StartupError_DocumentsFolderAccess_Body => "Startup error documents folder access";
    public static string StartupError_DocumentsFolderAccess_Body_Windows => "Startup error documents folder access windows";
    public static string StartupError_DocumentsFolderAccess_Subtitle => "Startup error documents folder access subtitle";
    public static string StartupError_DocumentsFolderAccess_Title => "Startup error documents folder access";
}
