// Stand-in for the maker's scene model: an item the user can pick in the renderer.
namespace Eltador.SceneModel;

public class InteractiveSceneItem : SceneItem, ICadPersistentItem
{
    public CadPersistentId PersistentId { get; init; }
}
