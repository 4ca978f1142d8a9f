// Stand-in for the maker's scene model: the exported scene of one document, its items by the
// renderer's model and node ids, its placed assets and the item under the pointer.
using Eltador.Cad.Documents;
using Eltador.RendererApi;
using Eltador.SceneModel;
using Eltador.ViewModels.Assets;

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

    private readonly SemaphoreSlim _updateSuppression = new(1, 1);

    /// <summary>Holds off the scene's updates until the scope is disposed; one scope at a time.</summary>
    public async Task<IDisposable> BeginUpdateSuppressionAsync(CancellationToken cancellationToken)
    {
        await _updateSuppression.WaitAsync(cancellationToken);
        return new UpdateSuppressionScope(_updateSuppression);
    }

    /// <summary>Raised when a renderer update of the main scene starts, with the task that runs it.</summary>
    public static event EventHandler<RendererUpdateEventArgs>? MainSceneRendererUpdateStarting;

    public SceneAssets Assets { get; } = new(items.Values);

    /// <summary>Whether the user can pick and edit items in the renderer.</summary>
    public bool IsInteractionEnabled { get; set; }

    public InteractiveSceneItem? MouseOverItem { get; set; }

    public InteractiveSceneItem? GetItemFromModelInstanceId(ModelEntityId id) => items.GetValueOrDefault(id) as InteractiveSceneItem;

    /// <summary>Interaction is possible only while the scene holds items.</summary>
    public void RefreshInteractionModeState() => IsInteractionEnabled = items.Count > 0;

    /// <summary>Reports a started renderer update of the main scene to MainSceneRendererUpdateStarting.</summary>
    protected static void OnMainSceneRendererUpdateStarting(object sender, RendererUpdateEventArgs e)
        => MainSceneRendererUpdateStarting?.Invoke(sender, e);
}
