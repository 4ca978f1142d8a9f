// Stand-in for the native renderer: the pixel layout of an image the stand-in draws.
namespace Eltador.RendererApi;

internal enum RasterFormat
{
    /// <summary>
    /// One byte per pixel.
    /// </summary>
    Gray8,

    /// <summary>
    /// Red, green, blue and an unused byte per pixel (opaque).
    /// </summary>
    Rgb,

    /// <summary>
    /// Red, green, blue and alpha per pixel, not premultiplied.
    /// </summary>
    Rgba,
}
