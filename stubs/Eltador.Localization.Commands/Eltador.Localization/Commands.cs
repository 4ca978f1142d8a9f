// Stand-in for the maker's localization: command texts (English).
namespace Eltador.Localization;

public static class Commands
{
    public static string TakeScreenshot_Title => "Take screenshot";
    public static string TakeScreenshot_Save_Title => "Save screenshot";
    public static string ImageRendering_OutputDir_Title => "Choose the output folder";
    public static string RenderImage_DefaultFolderMissing_Body => "The default folder does not exist. Choose another one, or set it in {0} > {1}.";
}
