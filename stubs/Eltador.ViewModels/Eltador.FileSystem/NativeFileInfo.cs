// Stand-in for the maker's file-system library: IFileInfo over System.IO.FileInfo.
namespace Eltador.FileSystem;

public class NativeFileInfo(FileInfo info) : IFileInfo
{
    public string Name => info.Name;
    public string FullName => info.FullName;
    public long Length => info.Length;
    public bool Exists => info.Exists;
    public DateTime LastWriteTimeUtc => info.LastWriteTimeUtc;
}
