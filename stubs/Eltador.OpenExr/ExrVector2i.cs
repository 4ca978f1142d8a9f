// Stand-in for the OpenEXR library: a two-component integer vector (v2i).
namespace Eltador.OpenExr;

public readonly record struct ExrVector2i(int X, int Y);
