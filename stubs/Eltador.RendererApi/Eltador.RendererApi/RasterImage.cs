// Stand-in for the native renderer: an image the stand-in drew, rows top-down without padding.
namespace Eltador.RendererApi;

internal sealed record RasterImage(int Width, int Height, RasterFormat Format, byte[] Pixels)
{
    public int BytesPerPixel => Format == RasterFormat.Gray8 ? 1 : 4;

    public int RowBytes => Width * BytesPerPixel;
}
