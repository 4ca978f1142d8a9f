// Stand-in for the maker's panorama service client: one panorama of a gallery.
namespace Eltador.Panorama.Dto;

public class TourPanorama
{
    public AccountPanoramaServerStateData PanoramaMetaData { get; set; } = new();
}
