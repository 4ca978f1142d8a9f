// Stand-in for the OpenEXR library: a header attribute with a typed value.
namespace Eltador.OpenExr;

public sealed class ExrAttribute<T> : ExrAttribute
{
    public ExrAttribute(string name, ExrAttributeType type, T value)
        : base(name, type)
    {
        Value = value;
    }

    public T Value { get; }
}
