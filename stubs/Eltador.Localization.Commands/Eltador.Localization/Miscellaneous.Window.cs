// Stand-in for the maker's localization: miscellaneous texts (English).
namespace Eltador.Localization;

public static partial class Miscellaneous
{
    public static string Error_DocumentClosed_Body => "The document has been closed or cannot be accessed.";
    public static string Generic_AcquiringLicense_Name => "Acquiring license...";
    public static string Generic_ApplyRendererResourcesUpdateError_Body => "The renderer resources could not be updated. Continue without them?";
    public static string Generic_ApplyRendererResourcesUpdateError_Title => "Renderer resources update failed";
    public static string Generic_DeleteSelection_Button => "Delete selection";
    public static string Generic_LoadingFailed_Name => "Loading failed";
    public static string Generic_Loading_Name => "Loading...";
    public static string Generic_OperationError_Body => "The operation failed in {0}.";
    public static string Navigation_HelpText => "Navigation";
    public static string Warning_Flickering_Body => "The scene is very large, so the image may flicker. Move the model closer to the origin.";
    public static string Warning_Flickering_Title => "Flickering warning";
}
