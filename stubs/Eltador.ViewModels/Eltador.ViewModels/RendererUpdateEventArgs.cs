// Stand-in for the maker's scene model: a scene update sent to one renderer instance.
using Eltador.RendererApi;

namespace Eltador.ViewModels;

public class RendererUpdateEventArgs(IEltadorInstance eltadorInstance, Task<UpdateResult> updateTask) : EventArgs
{
    public IEltadorInstance EltadorInstance { get; } = eltadorInstance;
    public Task<UpdateResult> UpdateTask { get; } = updateTask;
}
