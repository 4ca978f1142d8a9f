// Stand-in for the OpenEXR library: the untyped base of a header attribute.
namespace Eltador.OpenExr;

public abstract class ExrAttribute
{
    protected ExrAttribute(string name, ExrAttributeType type)
    {
        Name = name;
        Type = type;
    }

    public string Name { get; }

    public ExrAttributeType Type { get; }
}
