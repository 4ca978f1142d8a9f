// Stand-in for the OpenEXR library: an integer box with inclusive corners (box2i).
namespace Eltador.OpenExr;

public readonly record struct ExrBox2i(int XMin, int YMin, int XMax, int YMax);
