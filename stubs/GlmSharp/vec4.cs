// Stand-in for GlmSharp: vec4, a 4-component float vector (section planes, orthographic windows).
namespace GlmSharp;

public struct vec4 : IEquatable<vec4>
{
    public float x;

    public float y;

    public float z;

    public float w;

    public vec4(float x, float y, float z, float w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    /// <summary>
    /// Widens each component to double; as in GlmSharp the conversion is implicit, so the
    /// program's explicit (dvec4) casts also compile.
    /// </summary>
    public static implicit operator dvec4(vec4 v) => new(v.x, v.y, v.z, v.w);

    public static bool operator ==(vec4 lhs, vec4 rhs) => lhs.Equals(rhs);

    public static bool operator !=(vec4 lhs, vec4 rhs) => !lhs.Equals(rhs);

    /// <summary>
    /// Component-wise, with float.Equals semantics as in GlmSharp (NaN equals NaN).
    /// </summary>
    public bool Equals(vec4 rhs) => x.Equals(rhs.x) && y.Equals(rhs.y) && z.Equals(rhs.z) && w.Equals(rhs.w);

    public override bool Equals(object? obj) => obj is vec4 other && Equals(other);

    public override int GetHashCode()
    {
        unchecked
        {
            return ((((((x.GetHashCode()) * 397) ^ y.GetHashCode()) * 397) ^ z.GetHashCode()) * 397) ^ w.GetHashCode();
        }
    }
}
