// Stand-in for the maker's file-system library: facts about one folder.
namespace Eltador.FileSystem;

public interface IDirectoryInfo
{
    string Name { get; }
    string FullName { get; }
    bool Exists { get; }

    IFileInfo[] GetFiles();
}
