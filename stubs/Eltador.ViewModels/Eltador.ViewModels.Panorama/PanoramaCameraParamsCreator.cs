// Stand-in for the maker's panorama library: a renderer camera as panorama camera parameters.
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.ViewModels.Panorama;

public static class PanoramaCameraParamsCreator
{
    /// <summary>Position as is; the orientation as roll, pitch and yaw in radians.</summary>
    public static PanoramaCameraParams Create(CameraParams camera)
    {
        var (x, y, z, w) = ((double)camera.Orientation.x, (double)camera.Orientation.y, (double)camera.Orientation.z, (double)camera.Orientation.w);
        return new PanoramaCameraParams
        {
            x = camera.Position.x,
            y = camera.Position.y,
            z = camera.Position.z,
            roll = Math.Atan2(2 * (w * x + y * z), 1 - 2 * (x * x + y * y)),
            pitch = Math.Asin(Math.Clamp(2 * (w * y - z * x), -1, 1)),
            yaw = Math.Atan2(2 * (w * z + x * y), 1 - 2 * (y * y + z * z)),
        };
    }
}
