// Stand-in for the maker's file-system library: paths to remove when the program ends.
namespace Eltador.FileSystem;

public interface IDeletionQueue
{
    void AddDirectoryDeletion(string directory);
}
