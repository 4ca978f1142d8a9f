// Stand-in for the CAD link library: a host camera (perspective), in renderer coordinates.
using GlmSharp;

namespace Eltador.Cad.Views;

public class Camera
{
    public vec3 Position { get; init; }
    public quat Orientation { get; init; } = new(0, 0, 0, 1);

    /// <summary>In radians.</summary>
    public float FieldOfView { get; init; } = MathF.PI / 3;

    public bool TwoPointPerspective { get; init; }
}
