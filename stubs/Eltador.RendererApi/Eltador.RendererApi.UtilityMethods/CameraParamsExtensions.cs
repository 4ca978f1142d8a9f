// Stand-in for the renderer API: helpers over CameraParams.
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi.UtilityMethods;

public static class CameraParamsExtensions
{
    /// <summary>
    /// The projection mode the record fully describes: it needs the projection type, and for a
    /// perspective also the two-point flag; false when those fields are not active.
    /// </summary>
    public static bool TryGetProjectionMode(this CameraParams cameraParams, out ProjectionModes projectionMode)
    {
        projectionMode = ProjectionModes.Perspective;
        if (!cameraParams.ActiveFields.HasFlag(CameraFlags.ProjectionType))
        {
            return false;
        }

        if (cameraParams.ProjectionType == ProjectionType.Orthographic)
        {
            projectionMode = ProjectionModes.Orthographic;
            return true;
        }

        if (!cameraParams.ActiveFields.HasFlag(CameraFlags.TwoPoint))
        {
            return false;
        }

        projectionMode = cameraParams.TwoPoint ? ProjectionModes.TwoPoint : ProjectionModes.Perspective;
        return true;
    }
}
