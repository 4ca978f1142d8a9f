// Stand-in for the maker's view-model library: what a batch renders; callers name each kind in their own words.
namespace Eltador.ViewModels.Screenshot;

public enum BatchRenderingType
{
    Regular,
    PanoramaMono,
    PanoramaStereo,
    SelectedViews = Regular,
    MonoPanoramas = PanoramaMono,
    StereoPanoramas = PanoramaStereo,
    Panorama = PanoramaStereo,
}
