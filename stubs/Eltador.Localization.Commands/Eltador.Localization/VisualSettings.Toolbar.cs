// Stand-in for the maker's localization: visual settings texts (English).
namespace Eltador.Localization;

public static partial class VisualSettings
{
    public static string VisualSettings_HelpText => "Visual settings";
}
