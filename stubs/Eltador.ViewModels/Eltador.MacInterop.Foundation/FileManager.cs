// Stand-in for the maker's macOS interop library: NSFileManager's documents folder, answered from
// the file system.
namespace Eltador.MacInterop.Foundation;

public sealed class FileManager
{
    public static FileManager Default { get; } = new();

    public Url? DocumentsUrl
    {
        get
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return string.IsNullOrEmpty(path) ? null : new Url(path);
        }
    }
}
