// Stand-in for the maker's panorama library: image work on panoramas (thumbnails, JPEG).
using SkiaSharp;

namespace Eltador.ViewModels.Panorama;

public static class PanoramaUtils
{
    /// <summary>A JPEG of the image scaled so its longer side is at most <paramref name="maxSize"/>.</summary>
    public static byte[] CreateThumbnail(byte[] image, int maxSize)
    {
        using var bitmap = SKBitmap.Decode(image) ?? throw new ArgumentException("The panorama image cannot be decoded.", nameof(image));
        var scale = Math.Min(1.0, (double)maxSize / Math.Max(bitmap.Width, bitmap.Height));
        var info = new SKImageInfo(Math.Max(1, (int)(bitmap.Width * scale)), Math.Max(1, (int)(bitmap.Height * scale)));
        using var scaled = bitmap.Resize(info, SKFilterQuality.Medium);
        return Encode(scaled, 90);
    }

    public static byte[] ConvertToJpeg(byte[]? image, int quality)
    {
        using var bitmap = SKBitmap.Decode(image) ?? throw new ArgumentException("The panorama image cannot be decoded.", nameof(image));
        return Encode(bitmap, quality);
    }

    private static byte[] Encode(SKBitmap bitmap, int quality)
    {
        using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, quality);
        return data.ToArray();
    }
}
