// Stand-in for GlmSharp: dvec4, a 4-component double vector (section planes of CAD views).
namespace GlmSharp;

public struct dvec4
{
    public double x;

    public double y;

    public double z;

    public double w;

    public dvec4(double x, double y, double z, double w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    /// <summary>
    /// Narrows each component to float (rounded to the nearest float).
    /// </summary>
    public static explicit operator vec4(dvec4 v) => new((float)v.x, (float)v.y, (float)v.z, (float)v.w);
}
