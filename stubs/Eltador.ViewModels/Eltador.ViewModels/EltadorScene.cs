// Stand-in for the maker's scene model: the exported scene of one document, its items by the
// renderer's model and node ids.
using Eltador.RendererApi;
using Eltador.SceneModel;

namespace Eltador.ViewModels;

public class EltadorScene(IReadOnlyDictionary<ModelEntityId, SceneItem> items)
{
    public SceneItem? GetItemFromModelInstanceId(ModelEntityId id) => items.GetValueOrDefault(id);
}
