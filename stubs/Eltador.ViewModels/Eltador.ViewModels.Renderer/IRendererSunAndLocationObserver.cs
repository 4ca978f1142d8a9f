// Stand-in for the maker's view-model library: date changes reported by the renderer.
namespace Eltador.ViewModels.Renderer;

public interface IRendererSunAndLocationObserver
{
    event EventHandler<DateParamsChangedEventArgs>? DateParamsChanged;
}
