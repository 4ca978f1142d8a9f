// Stand-in for the OpenEXR library: compression methods, numbered as in the file format.
namespace Eltador.OpenExr;

public enum ExrCompression
{
    NoCompression = 0,
    PizCompression = 4,
}
