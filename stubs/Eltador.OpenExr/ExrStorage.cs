// Stand-in for the OpenEXR library: how a part stores its pixels.
namespace Eltador.OpenExr;

public enum ExrStorage
{
    ScanlineImage,
}
