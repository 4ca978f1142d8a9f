// Stand-in for the maker's localization: licensing texts (English).
namespace Eltador.Localization;

public static partial class Licensing
{
    public static string Licensing_FunctionalityNotIncludedInLicense_HelpText => "Licensing functionality not included in license";
}
