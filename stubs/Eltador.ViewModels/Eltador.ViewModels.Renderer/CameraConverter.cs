// Stand-in for the maker's view-model library: host cameras to renderer camera records and back.
using Eltador.Cad.Views;
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.ViewModels.Renderer;

public static class CameraConverter
{
    public static Camera FromCameraParams(CameraParams cameraParams) => cameraParams.ProjectionType == ProjectionType.Orthographic
        ? new OrthogonalCamera
        {
            Position = cameraParams.Position,
            Orientation = cameraParams.Orientation,
            OrthoWindow = cameraParams.OrthoWindow,
        }
        : new Camera
        {
            Position = cameraParams.Position,
            Orientation = cameraParams.Orientation,
            FieldOfView = (float)(cameraParams.FovType == FovType.Degrees ? cameraParams.Fov * Math.PI / 180 : cameraParams.Fov),
            TwoPointPerspective = cameraParams.TwoPoint,
        };

    /// <summary>Every field of the host camera is active in the record.</summary>
    public static CameraParams ToCameraParams(this Camera camera)
    {
        var cameraParams = new CameraParams
        {
            Position = camera.Position,
            Orientation = camera.Orientation,
        };
        if (camera is OrthogonalCamera orthogonal)
        {
            cameraParams.ProjectionType = ProjectionType.Orthographic;
            cameraParams.OrthoWindow = orthogonal.OrthoWindow;
        }
        else
        {
            cameraParams.ProjectionType = ProjectionType.Perspective;
            cameraParams.TwoPoint = camera.TwoPointPerspective;
            cameraParams.SetFov(camera.FieldOfView);
            cameraParams.SetFovType(FovType.Radians);
        }

        return cameraParams;
    }
}
