// Stand-in for GlmSharp: ivec2, a 2-component int vector (the material preview's render size).
namespace GlmSharp;

public struct ivec2
{
    public int x;

    public int y;

    public ivec2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}
