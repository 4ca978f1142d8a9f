// Stand-in for the maker's panorama service client: where a panorama was taken and how the camera was turned.
namespace Eltador.Panorama.Dto;

public class PanoramaCamera
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }
    public double Roll { get; set; }
    public double Pitch { get; set; }
    public double Yaw { get; set; }
}
