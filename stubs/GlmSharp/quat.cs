// Stand-in for GlmSharp: quat, a float quaternion (the renderer camera's orientation).
namespace GlmSharp;

public struct quat
{
    public float x;

    public float y;

    public float z;

    public float w;

    public quat(float x, float y, float z, float w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    /// <summary>
    /// Widens each component to double; as in GlmSharp the conversion is implicit, so the
    /// program's explicit (dquat) casts also compile.
    /// </summary>
    public static implicit operator dquat(quat v) => new(v.x, v.y, v.z, v.w);
}
