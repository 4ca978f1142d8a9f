// Stand-in for the maker's IO library: image helpers.
using SkiaSharp;

namespace Eltador.IO;

public static class BitmapTools
{
    /// <summary>Reads only the image header; throws when the file is not an image.</summary>
    public static SKSizeI GetPixelSize(string fileName)
    {
        using var codec = SKCodec.Create(fileName) ?? throw new InvalidDataException($"'{fileName}' is not an image.");
        return new SKSizeI(codec.Info.Width, codec.Info.Height);
    }
}
