// Stand-in for the maker's panorama service client: a gallery of account panoramas.
namespace Eltador.Panorama.Dto;

public class PanoramaTour
{
    public Guid PanoramaTourGuid { get; set; }
    public List<TourPanorama> TourPanoramas { get; set; } = [];
}
