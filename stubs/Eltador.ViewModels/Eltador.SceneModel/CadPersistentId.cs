// Stand-in for the maker's scene model: the host's lasting id of an element.
namespace Eltador.SceneModel;

public readonly record struct CadPersistentId(string Value)
{
    public bool IsEmpty => string.IsNullOrEmpty(Value);

    public override string ToString() => Value ?? "";
}
