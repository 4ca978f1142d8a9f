// Stand-in for the CAD link library: the host's side of rendering.
using Eltador.Cad.Views;

namespace Eltador.Cad.RenderingSync;

public interface ICadRenderingSync
{
    Task PreselectViewForNextStartAsync(ICadView view);
    Task SetGraphicsOverrideStateAsync(bool displayFilterOverride);
}
