// Stand-in for the renderer API: camera maths (removing a camera's roll, angle units).
using GlmSharp;

namespace Eltador.RendererApi;

/// <summary>
/// The renderer's camera frame: world up is +Z; a camera with the identity orientation looks along
/// +Y with +X to its right and +Z up. Roll is the turn about the view axis.
/// </summary>
public static class Calculator
{
    public static double RadianToDegree(double radians) => radians * (180.0 / Math.PI);

    /// <summary>
    /// The same orientation with the roll about the view axis removed, so the camera's right axis
    /// lies level and its up axis points upwards.
    /// </summary>
    public static dquat RemoveRoll(dquat orientation, double epsilon) => RemoveRoll(orientation, out _, epsilon);

    /// <summary>
    /// As <see cref="RemoveRoll(dquat, double)"/>; <paramref name="rollAngle"/> is the size of the
    /// roll removed, in radians (0 to pi). A roll up to <paramref name="epsilon"/>, or a camera
    /// looking straight up or down (where roll is undefined), leaves the orientation as it is.
    /// </summary>
    public static dquat RemoveRoll(dquat orientation, out double rollAngle, double epsilon)
    {
        rollAngle = 0;
        dquat q = Normalize(orientation);
        (double x, double y, double z) forward = Rotate(q, (0, 1, 0));
        (double x, double y, double z) right = Rotate(q, (1, 0, 0));

        // The level right axis is forward x world up; it vanishes when the view is vertical.
        (double x, double y, double z) levelRight = Cross(forward, (0, 0, 1));
        double levelLength = Length(levelRight);
        if (levelLength <= epsilon)
        {
            return q;
        }

        levelRight = Scale(levelRight, 1 / levelLength);
        double signedRoll = Math.Atan2(Dot(forward, Cross(right, levelRight)), Dot(right, levelRight));
        rollAngle = Math.Abs(signedRoll);
        if (rollAngle <= epsilon)
        {
            return q;
        }

        // Turning about the (world-space) view axis by the signed roll takes right onto the level
        // right and leaves the view direction as it is.
        double half = signedRoll / 2;
        double sin = Math.Sin(half);
        var turn = new dquat(forward.x * sin, forward.y * sin, forward.z * sin, Math.Cos(half));
        return Normalize(Multiply(turn, q));
    }

    private static dquat Multiply(dquat a, dquat b) => new(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    private static dquat Normalize(dquat q)
    {
        double length = Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
        return length == 0 ? new dquat(0, 0, 0, 1) : new dquat(q.x / length, q.y / length, q.z / length, q.w / length);
    }

    private static (double x, double y, double z) Rotate(dquat q, (double x, double y, double z) v)
    {
        // v' = v + 2w(u x v) + 2u x (u x v), with u the vector part of q.
        (double x, double y, double z) u = (q.x, q.y, q.z);
        (double x, double y, double z) t = Scale(Cross(u, v), 2);
        (double x, double y, double z) ut = Cross(u, t);
        return (v.x + q.w * t.x + ut.x, v.y + q.w * t.y + ut.y, v.z + q.w * t.z + ut.z);
    }

    private static (double x, double y, double z) Cross((double x, double y, double z) a, (double x, double y, double z) b) =>
        (a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

    private static double Dot((double x, double y, double z) a, (double x, double y, double z) b) => a.x * b.x + a.y * b.y + a.z * b.z;

    private static double Length((double x, double y, double z) v) => Math.Sqrt(Dot(v, v));

    private static (double x, double y, double z) Scale((double x, double y, double z) v, double factor) =>
        (v.x * factor, v.y * factor, v.z * factor);
}
