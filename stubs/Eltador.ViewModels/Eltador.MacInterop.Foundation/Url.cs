// Stand-in for the maker's macOS interop library: a file URL and whether it can be read.
namespace Eltador.MacInterop.Foundation;

public sealed class Url(string path)
{
    public string Path { get; } = path;

    public bool IsReadable
    {
        get
        {
            try
            {
                _ = Directory.EnumerateFileSystemEntries(Path).FirstOrDefault();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
