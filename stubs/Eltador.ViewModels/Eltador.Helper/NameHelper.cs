// Stand-in for the maker's helper library: names made unique with a numbered suffix.
namespace Eltador.Helper;

public static class NameHelper
{
    /// <summary>The name itself when free, else the first free "name{separator}2", "name{separator}3"...</summary>
    public static string GenerateUniqueName(string name, Func<string, bool> isFree, string separator)
    {
        var candidate = name;
        for (var number = 2; !isFree(candidate); number++)
        {
            candidate = name + separator + number;
        }

        return candidate;
    }
}
