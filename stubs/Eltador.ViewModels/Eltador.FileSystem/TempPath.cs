// Stand-in for the maker's file-system library: the temp folder.
namespace Eltador.FileSystem;

public static class TempPath
{
    public static string GetTempPath() => Path.GetTempPath();
}
