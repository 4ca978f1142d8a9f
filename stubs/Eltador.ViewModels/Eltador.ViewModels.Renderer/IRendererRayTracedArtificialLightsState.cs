// Stand-in for the maker's view-model library: whether ray-traced artificial lights can be used.
using System.ComponentModel;

namespace Eltador.ViewModels.Renderer;

public interface IRendererRayTracedArtificialLightsState : INotifyPropertyChanged
{
    bool IsAvailable { get; }
}
