// Stand-in for the renderer API: which fields of a CameraParams are set, plus the field groups.
namespace Eltador.RendererApi.EltadorAPI;

[Flags]
public enum CameraFlags
{
    None = 0,
    Position = 1 << 0,
    Orientation = 1 << 1,
    ProjectionType = 1 << 2,
    TwoPoint = 1 << 3,
    FovAngle = 1 << 4,
    FovType = 1 << 5,
    DofAmount = 1 << 6,
    DofDistance = 1 << 7,
    DofAutoFocus = 1 << 8,
    OrthoWindow = 1 << 9,

    /// <summary>
    /// A hint for the move: keep the camera's current orientation.
    /// </summary>
    KeepOrientation = 1 << 10,

    /// <summary>
    /// A hint for the move: keep the horizon level.
    /// </summary>
    KeepHorizont = 1 << 11,

    /// <summary>
    /// The fields that make up the projection: type, two-point correction and orthographic window.
    /// </summary>
    ProjectionMode = ProjectionType | TwoPoint | OrthoWindow,

    /// <summary>
    /// The hints on how the camera moves to the new pose.
    /// </summary>
    CameraMovement = KeepOrientation | KeepHorizont,

    /// <summary>
    /// Field of view and depth of field.
    /// </summary>
    ImageCalibration = FovAngle | FovType | DofAmount | DofDistance | DofAutoFocus,

    /// <summary>
    /// Every data field (the movement hints are not data).
    /// </summary>
    All = Position | Orientation | ProjectionMode | ImageCalibration,
}
