// Stand-in for the maker's scene model: the outcome of one renderer update of a scene.
namespace Eltador.ViewModels;

public class UpdateResult(IReadOnlyDictionary<object, Exception>? failedModels = null)
{
    /// <summary>The models whose update failed, by model key.</summary>
    public IReadOnlyDictionary<object, Exception> FailedModels { get; } = failedModels ?? new Dictionary<object, Exception>();
}
