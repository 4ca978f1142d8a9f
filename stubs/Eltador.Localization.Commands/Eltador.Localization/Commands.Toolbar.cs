// Stand-in for the maker's localization: command texts (English).
namespace Eltador.Localization;

public static partial class Commands
{
    public static string Projection_HelpText => "Projection";
}
