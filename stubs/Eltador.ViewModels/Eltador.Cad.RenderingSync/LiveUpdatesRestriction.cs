// Stand-in for the CAD link library: how far CAD may push its changes to the renderer live.
namespace Eltador.Cad.RenderingSync;

public enum LiveUpdatesRestriction
{
    None,
    CameraOnly,
    All,
}
