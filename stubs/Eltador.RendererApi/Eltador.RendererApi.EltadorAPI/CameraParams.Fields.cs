// Stand-in for the renderer API: CameraParams.Fields, the CameraFlags of each camera field by name.
namespace Eltador.RendererApi.EltadorAPI;

public partial struct CameraParams
{
    public static class Fields
    {
        public const CameraFlags Position = CameraFlags.Position;
        public const CameraFlags Orientation = CameraFlags.Orientation;
        public const CameraFlags ProjectionType = CameraFlags.ProjectionType;
        public const CameraFlags TwoPoint = CameraFlags.TwoPoint;
        public const CameraFlags FovAngle = CameraFlags.FovAngle;
        public const CameraFlags FovType = CameraFlags.FovType;
        public const CameraFlags DofAmount = CameraFlags.DofAmount;
        public const CameraFlags DofDistance = CameraFlags.DofDistance;
        public const CameraFlags DofAutoFocus = CameraFlags.DofAutoFocus;
        public const CameraFlags OrthoWindow = CameraFlags.OrthoWindow;
    }
}
