// Stand-in for the native renderer: writes a drawn image in the format its file extension names (PNG, JPEG, WebP through SkiaSharp; BMP directly; PNG otherwise).
using System.Runtime.InteropServices;
using System.Text.Json;
using SkiaSharp;

namespace Eltador.RendererApi;

internal static class ImageFileWriter
{
    private const int Quality = 92;

    public static void Write(RasterImage image, string path)
    {
        string? directory = Path.GetDirectoryName(Path.GetFullPath(path));
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        switch (Path.GetExtension(path).ToLowerInvariant())
        {
            case ".bmp":
                WriteBmp(image, path);
                break;
            case ".jpg":
            case ".jpeg":
                Encode(image, path, SKEncodedImageFormat.Jpeg);
                break;
            case ".webp":
                // Skia's WebP encoder takes colour images only.
                Encode(image.Format == RasterFormat.Gray8 ? ToRgba(image) : image, path, SKEncodedImageFormat.Webp);
                break;
            default:
                Encode(image, path, SKEncodedImageFormat.Png);
                break;
        }
    }

    public static void WriteJson<T>(T value, string path) => File.WriteAllText(path, JsonSerializer.Serialize(value));

    private static void Encode(RasterImage image, string path, SKEncodedImageFormat format)
    {
        (SKColorType colorType, SKAlphaType alphaType) = image.Format switch
        {
            RasterFormat.Gray8 => (SKColorType.Gray8, SKAlphaType.Opaque),
            RasterFormat.Rgb => (SKColorType.Rgb888x, SKAlphaType.Opaque),
            _ => (SKColorType.Rgba8888, SKAlphaType.Unpremul),
        };
        using var bitmap = new SKBitmap(new SKImageInfo(image.Width, image.Height, colorType, alphaType));
        nint pixels = bitmap.GetPixels();
        for (int y = 0; y < image.Height; y++)
        {
            Marshal.Copy(image.Pixels, y * image.RowBytes, pixels + y * bitmap.RowBytes, image.RowBytes);
        }

        bitmap.NotifyPixelsChanged();
        using SKData? data = bitmap.Encode(format, Quality);
        if (data is null)
        {
            throw new IOException($"SkiaSharp could not encode '{path}' as {format}.");
        }

        using FileStream stream = File.Create(path);
        data.SaveTo(stream);
    }

    /// <summary>
    /// An uncompressed Windows bitmap: 8-bit with a grey palette, 24-bit for opaque colour, 32-bit
    /// BGRA with alpha; rows bottom-up, padded to 4 bytes.
    /// </summary>
    private static void WriteBmp(RasterImage image, string path)
    {
        int bitsPerPixel = image.Format switch { RasterFormat.Gray8 => 8, RasterFormat.Rgb => 24, _ => 32 };
        int paletteBytes = bitsPerPixel == 8 ? 256 * 4 : 0;
        int rowBytes = (image.Width * bitsPerPixel / 8 + 3) & ~3;
        int pixelOffset = 14 + 40 + paletteBytes;

        using var writer = new BinaryWriter(File.Create(path));
        writer.Write((byte)'B');
        writer.Write((byte)'M');
        writer.Write(pixelOffset + rowBytes * image.Height);
        writer.Write(0);
        writer.Write(pixelOffset);
        writer.Write(40);
        writer.Write(image.Width);
        writer.Write(image.Height);
        writer.Write((short)1);
        writer.Write((short)bitsPerPixel);
        writer.Write(0);
        writer.Write(rowBytes * image.Height);
        writer.Write(2835);
        writer.Write(2835);
        writer.Write(bitsPerPixel == 8 ? 256 : 0);
        writer.Write(0);
        for (int i = 0; i < paletteBytes / 4; i++)
        {
            writer.Write((byte)i);
            writer.Write((byte)i);
            writer.Write((byte)i);
            writer.Write((byte)0);
        }

        var row = new byte[rowBytes];
        for (int y = image.Height - 1; y >= 0; y--)
        {
            int source = y * image.RowBytes;
            for (int x = 0; x < image.Width; x++, source += image.BytesPerPixel)
            {
                switch (bitsPerPixel)
                {
                    case 8:
                        row[x] = image.Pixels[source];
                        break;
                    case 24:
                        row[x * 3] = image.Pixels[source + 2];
                        row[x * 3 + 1] = image.Pixels[source + 1];
                        row[x * 3 + 2] = image.Pixels[source];
                        break;
                    default:
                        row[x * 4] = image.Pixels[source + 2];
                        row[x * 4 + 1] = image.Pixels[source + 1];
                        row[x * 4 + 2] = image.Pixels[source];
                        row[x * 4 + 3] = image.Pixels[source + 3];
                        break;
                }
            }

            writer.Write(row);
        }
    }

    private static RasterImage ToRgba(RasterImage gray)
    {
        var pixels = new byte[gray.Width * gray.Height * 4];
        for (int i = 0; i < gray.Pixels.Length; i++)
        {
            pixels[i * 4] = pixels[i * 4 + 1] = pixels[i * 4 + 2] = gray.Pixels[i];
            pixels[i * 4 + 3] = 255;
        }

        return new RasterImage(gray.Width, gray.Height, RasterFormat.Rgba, pixels);
    }
}
