// Stand-in for the OpenEXR library: the value types an attribute can have.
namespace Eltador.OpenExr;

public enum ExrAttributeType
{
    String,
}
