// Stand-in for the maker's web-service endpoints: the local folder that stands for the cloud
// services. Its path is the ELTADOR_CLOUD_FOLDER environment variable, by default Eltador/Cloud
// under the user's local application data. Records are kept as JSON files, uploads as files.
using System.Text.Json;

namespace Eltador.Endpoints;

public sealed class LocalCloudFolder
{
    public const string VariableName = "ELTADOR_CLOUD_FOLDER";

    public LocalCloudFolder()
        : this(Environment.GetEnvironmentVariable(VariableName) is { Length: > 0 } path
            ? path
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Eltador", "Cloud"))
    {
    }

    public LocalCloudFolder(string root)
    {
        Root = root;
    }

    public string Root { get; }

    /// <summary>The folder under the root, created when missing.</summary>
    public string GetFolder(params string[] parts)
    {
        var folder = Path.Combine([Root, .. parts]);
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static T Read<T>(string file) =>
        JsonSerializer.Deserialize<T>(File.ReadAllText(file)) ?? throw new InvalidDataException($"{file} holds no record.");

    public static void Write<T>(string file, T record) => File.WriteAllText(file, JsonSerializer.Serialize(record));

    public List<T> ReadAll<T>(params string[] folder) =>
        Directory.EnumerateFiles(GetFolder(folder), "*.json").Order().Select(Read<T>).ToList();

    public static string ToUrl(string file) => new Uri(file).AbsoluteUri;

    public static string ToFile(string url) => new Uri(url).LocalPath;

    /// <summary>Writes the content to the file a URL of this folder names, reporting each block.</summary>
    public static async Task UploadAsync(string url, byte[] content, IProgress<ByteCountProgress>? progress, CancellationToken cancellationToken)
    {
        const int blockSize = 1 << 20;
        await using var stream = File.Create(ToFile(url));
        for (var offset = 0; offset < content.Length; offset += blockSize)
        {
            var count = Math.Min(blockSize, content.Length - offset);
            await stream.WriteAsync(content.AsMemory(offset, count), cancellationToken);
            progress?.Report(new ByteCountProgress(offset + count, content.Length));
        }
    }
}
