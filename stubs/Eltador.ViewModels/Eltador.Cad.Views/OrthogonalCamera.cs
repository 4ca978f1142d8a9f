// Stand-in for the CAD link library: a host camera with parallel projection.
using GlmSharp;

namespace Eltador.Cad.Views;

public class OrthogonalCamera : Camera
{
    /// <summary>Left, right, bottom and top of the visible area.</summary>
    public vec4 OrthoWindow { get; init; }
}
