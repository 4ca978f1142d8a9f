// Stand-in for the maker's localization: command texts (English).
namespace Eltador.Localization;

public static partial class Commands
{
    public static string TakeScreenshot_Title => "Take screenshot";
    public static string TakeScreenshot_Save_Title => "Save screenshot";
    public static string ImageRendering_OutputDir_Title => "Choose the output folder";
    public static string RenderImage_DefaultFolderMissing_Body => "The default folder does not exist. Choose another one, or set it in {0} > {1}.";
    public static string AssetLibrary_Title => "Asset library";
    public static string CapturePanorama_PanoramaExports_Name => "Panorama exports";
    public static string CommandLockedInSiteContext_HelpText => "{0} is locked while the site context is edited.";
    public static string CommandLockedInVR_HelpText => "This command is locked in VR.";
    public static string Hmd_VrMode_Name => "VR mode";
    public static string Shared_EltadorNotStarted_Body => "The renderer is not started.";
    public static string Shared_EltadorNotStarted_Title => "The renderer is not started.";
    public static string Shared_Error_CaptureInProgress_Body => "{0} cannot run while {1} is in progress.";
    public static string Shared_Error_DocumentClosed => "{0}: the document was closed. {1}";
    public static string Shared_Error_ExportInProgress_Body => "{0} cannot run while the scene is being exported.";
    public static string Shared_Error_LeaveModeConfirmation_Title => "Leave {0} mode to use {1}.";
    public static string Shared_Error_NoActiveDocument_ModeDisabled_Body => "{0} needs an active document. {1}";
    public static string Shared_Error_UploadsMigrationInProgress_Body => "{0} cannot run while uploads are being migrated.";
    public static string Shared_GenericError_Title => "Generic error";
    public static string Shared_Locked_ChaosDisabledGenAi_Body => "{0} is disabled: generative AI is turned off.";
    public static string Shared_Locked_NoDocument_Body => "No active document.";
    public static string Shared_Unlicensed_Body => "Your licence does not include {0}.";
    public static string Shared_Unlicensed_Title => "Unlicensed";
    public static string StandaloneExport_Standalones_Name => "Standalones";
    public static string VideoEditor_Title => "Video editor";
    public static string CommandLockedForWindowResolution_HelpText => "Command locked for window resolution";
    public static string CommandLockedInOrtho_HelpText => "Command locked in ortho";
    public static string TakeScreenshot_HelpText => "Take screenshot";
    public static string TakeScreenshot_Progress_MultiDocument_Title => "Take screenshot progress multi document: {0}";
    public static string TakeScreenshot_Progress_SingleDocument_Title => "Take screenshot progress single document";
    public static string ToggleHelp_HelpText => "Toggle help";
    public static string ToggleHelp_Title => "Toggle help";
    public static string ToggleMinimap_HelpText => "Toggle minimap";
    public static string ToggleMinimap_Title => "Toggle minimap";
    public static string ToggleSafeFrame_HelpText => "Toggle safe frame";
    public static string ToggleSafeFrame_Title => "Toggle safe frame";
    public static string Veras_HelpText => "Veras";
    public static string Veras_Title => "Veras";
    public static string VisualSettings_HelpText => "Visual settings";
    public static string Hmd_Title => "VR headset";
    public static string Hmd_HelpText => "Show the scene in the VR headset.";
    public static string Hmd_Enable_HelpText => "Turn the VR headset on.";
    public static string Hmd_Disable_HelpText => "Turn the VR headset off.";
    public static string Hmd_Incompatible_HelpText => "The primary GPU does not support VR.";
    public static string VisualSettings_Title => "Visual settings";
}
