// Stand-in for the maker's view-model library: splits a CamelCase name into words.
using System.Text.RegularExpressions;

namespace Eltador.ViewModels;

public static partial class CamelCaseConverter
{
    /// <summary>"TwoPoint" gives "Two Point".</summary>
    public static string Convert(string name) => WordStart().Replace(name, " ");

    [GeneratedRegex("(?<=[a-z0-9])(?=[A-Z])")]
    private static partial Regex WordStart();
}
