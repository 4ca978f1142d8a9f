// Stand-in for the maker's IO library: well-known paths.
namespace Eltador.IO;

public static class SpecialPaths
{
    public static string UserHomeDirectory => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
}
