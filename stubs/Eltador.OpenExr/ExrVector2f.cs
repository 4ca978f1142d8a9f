// Stand-in for the OpenEXR library: a two-component float vector (v2f).
namespace Eltador.OpenExr;

public readonly record struct ExrVector2f(float X, float Y);
