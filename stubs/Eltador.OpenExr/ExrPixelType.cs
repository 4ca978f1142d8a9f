// Stand-in for the OpenEXR library: channel pixel types, numbered as in the file format.
namespace Eltador.OpenExr;

public enum ExrPixelType
{
    UInt = 0,
    Half = 1,
    Float = 2,
}
