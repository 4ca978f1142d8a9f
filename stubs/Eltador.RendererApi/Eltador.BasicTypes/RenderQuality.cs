// Stand-in for the maker's basic types: the render quality levels.
namespace Eltador.BasicTypes;

public enum RenderQuality
{
    Low,
    Medium,
    High,
    Ultra,
}
