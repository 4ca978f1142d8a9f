// Stand-in for the maker's scene model: the exported scene of one document, its items by the
// renderer's model and node ids.
using Eltador.Cad.Documents;
using Eltador.RendererApi;
using Eltador.SceneModel;

namespace Eltador.ViewModels;

public class EltadorScene(IReadOnlyDictionary<ModelEntityId, SceneItem> items) : Scene
{
    /// <summary>A scene of the document whose world <paramref name="world"/> loads, shown in the instance.</summary>
    public EltadorScene(IEltadorInstance instance, Task world, ICadDocument document)
        : this(new Dictionary<ModelEntityId, SceneItem>())
    {
        Instance = instance;
        World = world;
    }

    public SceneItem? GetItemFromModelInstanceId(ModelEntityId id) => items.GetValueOrDefault(id);

    private readonly SemaphoreSlim _updateSuppression = new(1, 1);

    /// <summary>Holds off the scene's updates until the scope is disposed; one scope at a time.</summary>
    public async Task<IDisposable> BeginUpdateSuppressionAsync(CancellationToken cancellationToken)
    {
        await _updateSuppression.WaitAsync(cancellationToken);
        return new UpdateSuppressionScope(_updateSuppression);
    }
}
