// Stand-in for the maker's localization: miscellaneous texts (English).
namespace Eltador.Localization;

public static partial class Miscellaneous
{
    public static string Error_ExportFailed => "Export failed";
}
