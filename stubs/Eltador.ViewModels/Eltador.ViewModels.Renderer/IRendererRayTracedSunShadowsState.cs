// Stand-in for the maker's view-model library: whether ray-traced sun shadows can be used.
using System.ComponentModel;

namespace Eltador.ViewModels.Renderer;

public interface IRendererRayTracedSunShadowsState : INotifyPropertyChanged
{
    bool IsAvailable { get; }
}
