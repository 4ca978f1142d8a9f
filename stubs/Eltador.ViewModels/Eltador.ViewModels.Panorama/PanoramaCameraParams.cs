// Stand-in for the maker's panorama library: where a panorama was taken and how the camera was turned.
namespace Eltador.ViewModels.Panorama;

public class PanoramaCameraParams
{
    public double x { get; set; }
    public double y { get; set; }
    public double z { get; set; }
    public double roll { get; set; }
    public double pitch { get; set; }
    public double yaw { get; set; }
}
