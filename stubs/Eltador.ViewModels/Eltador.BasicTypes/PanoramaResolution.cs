// Stand-in for the maker's basic types: the panorama sizes.
namespace Eltador.BasicTypes;

public enum PanoramaResolution
{
    Low,
    Medium,
    High,
    Ultra,
}
