// Stand-in for the maker's click-tracking library: what a rendered image was like.
using SkiaSharp;

namespace Eltador.ViewModels.ClickTracking;

public record RenderingImageData(string Extension, long FileSize, SKSizeI ImageSize, BasicTypes.RenderQuality RenderQuality, bool Layered);
