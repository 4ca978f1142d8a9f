// Stand-in for the maker's localization: commands texts (English).
namespace Eltador.Localization;

public static partial class Commands
{
    public static string AIEnhancer_HelpText => "Enhance the current view with AI";
    public static string AIEnhancer_Title => "AI Enhancer";
    public static string Auralization_SoundFiles_Name => "Sound files";
    public static string BatchRendering_HelpText => "Render several views as a batch";
    public static string BatchRendering_Progress_Description => "Rendering views";
    public static string BatchRendering_Title => "Batch rendering";
    public static string EltadorWindowSettings_HelpText => "Window settings";
    public static string EnvisionLiveLink_HelpText => "Continue in Envision with a live link";
    public static string EnvisionLiveLink_Title => "Envision Live Link";
    public static string MonoPanoramaBatchRendering_Progress_Description => "Rendering mono panoramas";
    public static string RenderImage_PresetFolderMissing_Body => "The output folder of preset '{0}' for view '{1}' does not exist.";
    public static string RenderImage_PresetFolderMissing_FolderPrompt => "Please choose an output folder.";
    public static string Shared_Error_LeaveModeConfirmation_Body => "Leave {0} to start {1}?";
    public static string Shared_Error_LeaveModeFailed_Body => "Leaving {0} failed.";
    public static string Shared_Error_LeaveModeFailed_Title => "Could not leave {0}";
    public static string Shared_Locked_NoViews_Body => "{0} needs at least one view.";
    public static string StereoPanoramaBatchRendering_Progress_Description => "Rendering stereo panoramas";
}
