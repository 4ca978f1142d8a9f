// Stand-in for the renderer API: a camera record; each field set marks itself in ActiveFields, so a record can carry only some fields.
using GlmSharp;

namespace Eltador.RendererApi.EltadorAPI;

public partial struct CameraParams
{
    private vec3 _position;
    private quat _orientation;
    private ProjectionType _projectionType;
    private bool _twoPoint;
    private float _fov;
    private FovType _fovType;
    private float _dofAmount;
    private float _dofDistance;
    private bool _dofAutoFocus;
    private vec4 _orthoWindow;

    /// <summary>
    /// The fields this record carries; a renderer applies only these.
    /// </summary>
    public CameraFlags ActiveFields { get; set; }

    public vec3 Position
    {
        readonly get => _position;
        set => Set(ref _position, value, CameraFlags.Position);
    }

    public quat Orientation
    {
        readonly get => _orientation;
        set => Set(ref _orientation, value, CameraFlags.Orientation);
    }

    public ProjectionType ProjectionType
    {
        readonly get => _projectionType;
        set => Set(ref _projectionType, value, CameraFlags.ProjectionType);
    }

    public bool TwoPoint
    {
        readonly get => _twoPoint;
        set => Set(ref _twoPoint, value, CameraFlags.TwoPoint);
    }

    /// <summary>
    /// The field-of-view angle, set with <see cref="SetFov"/>.
    /// </summary>
    public readonly float Fov => _fov;

    /// <summary>
    /// The unit the field of view was given in, set with <see cref="SetFovType"/>.
    /// </summary>
    public readonly FovType FovType => _fovType;

    public float DofAmount
    {
        readonly get => _dofAmount;
        set => Set(ref _dofAmount, value, CameraFlags.DofAmount);
    }

    public float DofDistance
    {
        readonly get => _dofDistance;
        set => Set(ref _dofDistance, value, CameraFlags.DofDistance);
    }

    public bool DofAutoFocus
    {
        readonly get => _dofAutoFocus;
        set => Set(ref _dofAutoFocus, value, CameraFlags.DofAutoFocus);
    }

    /// <summary>
    /// The orthographic view window (left, right, bottom, top).
    /// </summary>
    public vec4 OrthoWindow
    {
        readonly get => _orthoWindow;
        set => Set(ref _orthoWindow, value, CameraFlags.OrthoWindow);
    }

    public void SetFov(float fov) => Set(ref _fov, fov, CameraFlags.FovAngle);

    public void SetFovType(FovType fovType) => Set(ref _fovType, fovType, CameraFlags.FovType);

    /// <summary>
    /// A copy with the given fields marked inactive (their values stay but are not applied).
    /// </summary>
    public readonly CameraParams WithoutFields(CameraFlags fields)
    {
        CameraParams copy = this;
        copy.ActiveFields &= ~fields;
        return copy;
    }

    /// <summary>
    /// Copies the fields that <paramref name="source"/> marks active into this record and marks them
    /// active here; the movement hints are not copied.
    /// </summary>
    internal void Merge(in CameraParams source)
    {
        CameraFlags fields = source.ActiveFields;
        if (fields.HasFlag(CameraFlags.Position)) Position = source._position;
        if (fields.HasFlag(CameraFlags.Orientation)) Orientation = source._orientation;
        if (fields.HasFlag(CameraFlags.ProjectionType)) ProjectionType = source._projectionType;
        if (fields.HasFlag(CameraFlags.TwoPoint)) TwoPoint = source._twoPoint;
        if (fields.HasFlag(CameraFlags.FovAngle)) SetFov(source._fov);
        if (fields.HasFlag(CameraFlags.FovType)) SetFovType(source._fovType);
        if (fields.HasFlag(CameraFlags.DofAmount)) DofAmount = source._dofAmount;
        if (fields.HasFlag(CameraFlags.DofDistance)) DofDistance = source._dofDistance;
        if (fields.HasFlag(CameraFlags.DofAutoFocus)) DofAutoFocus = source._dofAutoFocus;
        if (fields.HasFlag(CameraFlags.OrthoWindow)) OrthoWindow = source._orthoWindow;
    }

    private void Set<T>(ref T field, T value, CameraFlags flag)
    {
        field = value;
        ActiveFields |= flag;
    }
}
