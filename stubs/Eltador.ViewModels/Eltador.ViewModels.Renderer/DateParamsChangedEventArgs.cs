// Stand-in for the maker's view-model library: the renderer's new date and time.
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.ViewModels.Renderer;

public class DateParamsChangedEventArgs(TimeData timeData) : EventArgs
{
    public TimeData TimeData { get; } = timeData;
}
