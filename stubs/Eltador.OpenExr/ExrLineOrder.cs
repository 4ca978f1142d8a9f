// Stand-in for the OpenEXR library: the order of scanlines in a file, numbered as in the file format.
namespace Eltador.OpenExr;

public enum ExrLineOrder
{
    Increasing = 0,
}
