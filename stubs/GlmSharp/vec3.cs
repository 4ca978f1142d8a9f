// Stand-in for GlmSharp: vec3, a 3-component float vector (a selection's world-space position).
namespace GlmSharp;

public struct vec3
{
    public float x;

    public float y;

    public float z;

    public vec3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }
}
