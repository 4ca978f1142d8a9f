// Stand-in for the renderer API: the entity selection API of a running renderer.
namespace Eltador.RendererApi;

public interface IEltadorSelectionApi
{
    EltadorResult GetSelectionModeEnabled(out bool enabled);

    EltadorResult SetSelectionModeEnabled(bool enabled);

    /// <summary>
    /// Turns off selection and hover highlights until the next pick.
    /// </summary>
    EltadorResult DeactivateAllSelectionEffects();

    EltadorResult RegisterEntitySelectionStatusChangeCallback(EntitySelectionStatusChangeCallback callback, ref IDisposable? subscription);

    /// <summary>
    /// The callback gets the model and instance id under the cursor, or uint.MaxValue as model id
    /// when the request was not on a model.
    /// </summary>
    EltadorResult RegisterContextMenuOpenCallback(Action<uint, uint> callback, ref IDisposable? subscription);
}
