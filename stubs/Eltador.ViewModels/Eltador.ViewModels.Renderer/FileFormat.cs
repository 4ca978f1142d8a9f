// Stand-in for the maker's core library: image file types the program writes.
using Avalonia.Platform.Storage;

namespace Eltador.ViewModels.Renderer;

public sealed class FileFormat
{
    public static FileFormat Png { get; } = new("PNG image", "png");
    public static FileFormat Jpg { get; } = new("JPEG image", "jpg", "jpeg");
    public static FileFormat Bmp { get; } = new("Bitmap image", "bmp");
    public static FileFormat Webp { get; } = new("WebP image", "webp");

    public static IReadOnlyList<FileFormat> ScreenshotFormats { get; } = [Png, Jpg, Bmp, Webp];

    /// <summary>The screenshot formats as save-dialog file types.</summary>
    public static IEnumerable<FilePickerFileType> ScreenshotFilePickerFileTypes => ScreenshotFormats.Select(f => f.ToFileType());

    private FileFormat(string name, params string[] extensions)
    {
        Name = name;
        Extensions = extensions;
    }

    public string Name { get; }

    /// <summary>Without the dot; the first is the one written.</summary>
    public IReadOnlyList<string> Extensions { get; }

    public string Extension => Extensions[0];

    public FilePickerFileType ToFileType() => new(Name) { Patterns = Extensions.Select(e => "*." + e).ToArray() };
}
