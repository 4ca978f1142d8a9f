// Stand-in for the maker's click-tracking library: what a rendered panorama was like.
using Eltador.BasicTypes;

namespace Eltador.ViewModels.ClickTracking;

public record RenderingPanoramaData(bool IsStereo, PanoramaResolution Resolution, RenderQuality RenderQuality);
