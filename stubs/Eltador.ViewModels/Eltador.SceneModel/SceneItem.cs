// Stand-in for the maker's scene model: one item of the exported scene.
namespace Eltador.SceneModel;

public abstract class SceneItem
{
    public string Name { get; init; } = "";
}
