// Stand-in for the maker's localization: miscellaneous texts (English).
namespace Eltador.Localization;

public static partial class Miscellaneous
{
    public static string DefaultMode_Title => "Default mode";
    public static string Feature_UnavailableInArtisticModes_HelpText => "Feature unavailable in artistic modes: {0}";
    public static string Navigation_FlyMode_Name => "Navigation fly mode";
    public static string Navigation_WalkMode_Name => "Navigation walk mode";
    public static string Generic_Continue_Button => "Generic continue button";
    public static string HelpCenter_Text => "Help center";
    public static string StartupError_LaunchedDirectly => "Startup error launched directly";
}
