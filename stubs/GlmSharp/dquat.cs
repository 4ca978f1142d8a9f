// Stand-in for GlmSharp: dquat, a double quaternion (orientation while the roll is removed).
namespace GlmSharp;

public struct dquat
{
    public double x;

    public double y;

    public double z;

    public double w;

    public dquat(double x, double y, double z, double w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    /// <summary>
    /// Narrows each component to float (rounded to the nearest float).
    /// </summary>
    public static explicit operator quat(dquat v) => new((float)v.x, (float)v.y, (float)v.z, (float)v.w);
}
