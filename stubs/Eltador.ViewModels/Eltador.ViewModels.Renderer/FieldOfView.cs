// Stand-in for the maker's view-model library: a field-of-view angle and the unit it was given in.
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.ViewModels.Renderer;

public readonly struct FieldOfView
{
    /// <summary>An angle in degrees.</summary>
    public FieldOfView(double degrees) : this(degrees, FovType.Degrees)
    {
    }

    public FieldOfView(double angle, FovType type)
    {
        Radians = type == FovType.Radians ? angle : angle * Math.PI / 180;
        Type = type;
    }

    /// <summary>The field of view a camera record carries.</summary>
    public FieldOfView(CameraParams camera) : this(camera.Fov, camera.FovType)
    {
    }

    public double Radians { get; }

    public FovType Type { get; }
}
