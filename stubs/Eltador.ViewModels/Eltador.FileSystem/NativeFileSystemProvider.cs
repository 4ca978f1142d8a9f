// Stand-in for the maker's file-system library: the provider over System.IO.
namespace Eltador.FileSystem;

public class NativeFileSystemProvider : IFileSystemProvider
{
    public bool Exists(string? path) => File.Exists(path);
    public bool DirectoryExists(string? path) => Directory.Exists(path);
    public void CreateDirectory(string path) => Directory.CreateDirectory(path);
    public void Delete(string path) => File.Delete(path);
    public void DeleteDirectory(string path, bool recursive) => Directory.Delete(path, recursive);

    public void DeleteDirectoryIfExists(string path)
    {
        if (Directory.Exists(path))
        {
            Directory.Delete(path, true);
        }
    }

    public void Copy(string source, string destination, bool overwrite) => File.Copy(source, destination, overwrite);
    public Stream Create(string path) => File.Create(path);
    public Stream OpenRead(string path) => File.OpenRead(path);
    public Stream OpenWrite(string path) => File.OpenWrite(path);
    public StreamWriter CreateText(string path) => File.CreateText(path);
    public string ReadAllText(string path) => File.ReadAllText(path);
    public string[] ReadAllLines(string path) => File.ReadAllLines(path);
    public byte[] ReadAllBytes(string path) => File.ReadAllBytes(path);

    public Task<byte[]> ReadAllBytesAsync(string path, CancellationToken cancellationToken = default) =>
        File.ReadAllBytesAsync(path, cancellationToken);

    public void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);
    public void WriteAllLines(string path, IEnumerable<string> lines) => File.WriteAllLines(path, lines);
    public void WriteAllBytes(string path, byte[] bytes) => File.WriteAllBytes(path, bytes);

    public Task WriteAllBytesAsync(string path, byte[] bytes, CancellationToken cancellationToken = default) =>
        File.WriteAllBytesAsync(path, bytes, cancellationToken);

    public DateTime GetLastWriteTime(string path) => File.GetLastWriteTime(path);

    public string[] GetFiles(string path, string searchPattern, SearchOption searchOption) =>
        Directory.GetFiles(path, searchPattern, searchOption);

    public IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption) =>
        Directory.EnumerateFiles(path, searchPattern, searchOption);

    public IFileInfo GetFileInfo(string path) => new NativeFileInfo(new FileInfo(path));
    public IDirectoryInfo GetDirectoryInfo(string path) => new NativeDirectoryInfo(new DirectoryInfo(path));
}
