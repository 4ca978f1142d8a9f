// Stand-in for the maker's file-system library: file and folder access behind an interface.
namespace Eltador.FileSystem;

public interface IFileSystemProvider
{
    bool Exists(string? path);
    bool DirectoryExists(string? path);
    void CreateDirectory(string path);
    void Delete(string path);
    void DeleteDirectory(string path, bool recursive);
    void DeleteDirectoryIfExists(string path);
    void Copy(string source, string destination, bool overwrite);
    Stream Create(string path);
    Stream OpenRead(string path);
    Stream OpenWrite(string path);
    StreamWriter CreateText(string path);
    string ReadAllText(string path);
    string[] ReadAllLines(string path);
    byte[] ReadAllBytes(string path);
    Task<byte[]> ReadAllBytesAsync(string path, CancellationToken cancellationToken = default);
    void WriteAllText(string path, string contents);
    void WriteAllLines(string path, IEnumerable<string> lines);
    void WriteAllBytes(string path, byte[] bytes);
    Task WriteAllBytesAsync(string path, byte[] bytes, CancellationToken cancellationToken = default);
    DateTime GetLastWriteTime(string path);
    string[] GetFiles(string path, string searchPattern, SearchOption searchOption);
    IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption);
    IFileInfo GetFileInfo(string path);
    IDirectoryInfo GetDirectoryInfo(string path);
}
