// Stand-in for the maker's file-system library: facts about one file.
namespace Eltador.FileSystem;

public interface IFileInfo
{
    string Name { get; }
    string FullName { get; }
    long Length { get; }
    bool Exists { get; }
    DateTime LastWriteTimeUtc { get; }
}
