// Stand-in for the maker's file-system library: IDirectoryInfo over System.IO.DirectoryInfo.
namespace Eltador.FileSystem;

public class NativeDirectoryInfo(DirectoryInfo info) : IDirectoryInfo
{
    public string Name => info.Name;
    public string FullName => info.FullName;
    public bool Exists => info.Exists;

    public IFileInfo[] GetFiles() => info.GetFiles().Select(f => (IFileInfo)new NativeFileInfo(f)).ToArray();
}
