// Stand-in for the maker's localization: application mode texts (English).
namespace Eltador.Localization;

public static partial class Mode
{
    public static string ModeArea_Hotkey => "Esc";
    public static string ModeArea_HotkeyTitle => "Default";
    public static string ModeArea_HelpText => "Leave the current mode.";
    public static string ModeFed_Hotkey => "C";
    public static string ModeFed_HotkeyTitle => "Collaboration";
    public static string ModeFed_HelpText => "Review and create issues.";
    public static string ModeBim_Hotkey => "B";
    public static string ModeBim_HotkeyTitle => "BIM";
    public static string ModeBim_HelpText => "Show the BIM data of the model.";
    public static string ModeViewManagement_Hotkey => "F";
    public static string ModeViewManagement_HotkeyTitle => "View management";
    public static string ModeViewManagement_HelpText => "Manage the document's views.";
    public static string ModeLightManagement_Hotkey => "";
    public static string ModeLightManagement_HotkeyTitle => "Light management";
    public static string ModeLightManagement_HelpText => "Adjust the scene's lights.";
    public static string ModeAssetPlacement_Hotkey => "L";
    public static string ModeAssetPlacement_HotkeyTitle => "Asset library";
    public static string ModeAssetPlacement_HelpText => "Place assets from the library.";
    public static string ModeSiteContext_Hotkey => "O";
    public static string ModeSiteContext_HotkeyTitle => "Site context";
    public static string ModeSiteContext_HelpText => "Add the surroundings of the site.";
    public static string ModeVideoEditor_Hotkey => "V";
    public static string ModeVideoEditor_HotkeyTitle => "Video editor";
    public static string ModeVideoEditor_HelpText => "Edit camera paths and render videos.";
    public static string ModeImpact_Hotkey => "N";
    public static string ModeImpact_HotkeyTitle => "Building performance";
    public static string ModeBuildingPerformance_HelpText => "Analyse the building's performance.";
    public static string ModeMandatoryDownload_TitleText => "Paper model customization";
}
