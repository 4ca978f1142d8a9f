// Stand-in for the maker's localization: miscellaneous texts (English).
namespace Eltador.Localization;

public static partial class Miscellaneous
{
    public static string DefaultMode_Title => "Default mode";
    public static string Feature_UnavailableInArtisticModes_HelpText => "Feature unavailable in artistic modes: {0}";
}
