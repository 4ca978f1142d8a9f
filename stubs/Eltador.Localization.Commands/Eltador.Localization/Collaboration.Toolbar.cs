// Stand-in for the maker's localization: collaboration texts (English).
namespace Eltador.Localization;

public static partial class Collaboration
{
    public static string CreateIssue_Button => "Create issue";
}
