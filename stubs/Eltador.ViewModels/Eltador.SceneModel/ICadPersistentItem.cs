// Stand-in for the maker's scene model: an item that keeps the host's id across sessions.
namespace Eltador.SceneModel;

public interface ICadPersistentItem
{
    CadPersistentId PersistentId { get; }
}
