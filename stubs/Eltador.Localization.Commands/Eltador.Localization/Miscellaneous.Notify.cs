// Stand-in for the maker's localization: miscellaneous texts (English).
namespace Eltador.Localization;

public static partial class Miscellaneous
{
    public static string VersionCheck_NewPreviewVersion_Title => "A new preview version is available";
    public static string VersionCheck_NewVersion_Body => "Click here to download the new version.";
    public static string VersionCheck_NewVersion_Title => "A new version is available";
}
