// Stand-in for GlmSharp: mat3, a column-major 3x3 float matrix (sent to the preview subprocess).
namespace GlmSharp;

/// <summary>
/// Field mCR is column C, row R, as in GlmSharp.
/// </summary>
public struct mat3 : IEquatable<mat3>
{
    public float m00;

    public float m01;

    public float m02;

    public float m10;

    public float m11;

    public float m12;

    public float m20;

    public float m21;

    public float m22;

    /// <summary>
    /// Takes the nine values column by column, the order <see cref="Values1D"/> gives them back in.
    /// </summary>
    public mat3(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
    {
        this.m00 = m00;
        this.m01 = m01;
        this.m02 = m02;
        this.m10 = m10;
        this.m11 = m11;
        this.m12 = m12;
        this.m20 = m20;
        this.m21 = m21;
        this.m22 = m22;
    }

    /// <summary>
    /// A new array of the nine values in field (column-major) order.
    /// </summary>
    public float[] Values1D => [m00, m01, m02, m10, m11, m12, m20, m21, m22];

    public static bool operator ==(mat3 lhs, mat3 rhs) => lhs.Equals(rhs);

    public static bool operator !=(mat3 lhs, mat3 rhs) => !lhs.Equals(rhs);

    /// <summary>
    /// Component-wise, with float.Equals semantics as in GlmSharp (NaN equals NaN).
    /// </summary>
    public bool Equals(mat3 rhs) =>
        m00.Equals(rhs.m00) && m01.Equals(rhs.m01) && m02.Equals(rhs.m02) &&
        m10.Equals(rhs.m10) && m11.Equals(rhs.m11) && m12.Equals(rhs.m12) &&
        m20.Equals(rhs.m20) && m21.Equals(rhs.m21) && m22.Equals(rhs.m22);

    public override bool Equals(object? obj) => obj is mat3 other && Equals(other);

    public override int GetHashCode()
    {
        unchecked
        {
            var hash = m00.GetHashCode();
            hash = (hash * 397) ^ m01.GetHashCode();
            hash = (hash * 397) ^ m02.GetHashCode();
            hash = (hash * 397) ^ m10.GetHashCode();
            hash = (hash * 397) ^ m11.GetHashCode();
            hash = (hash * 397) ^ m12.GetHashCode();
            hash = (hash * 397) ^ m20.GetHashCode();
            hash = (hash * 397) ^ m21.GetHashCode();
            hash = (hash * 397) ^ m22.GetHashCode();
            return hash;
        }
    }
}
