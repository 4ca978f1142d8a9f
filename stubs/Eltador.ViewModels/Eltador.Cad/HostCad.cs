// Stand-in for the CAD link library: the CAD programs that can host the renderer.
namespace Eltador.Cad;

public enum HostCad
{
    Archicad,
    Revit,
    Rhino,
    Sketchup,
    SketchUp = Sketchup,
    VectorWorks,
    Standalone,
}
