// Stand-in for the CAD link library: the section planes of one host view, or the scene-wide ones.
using GlmSharp;

namespace Eltador.Cad.Views;

public record ViewSectionPlanes(bool UseGlobalSectionPlanes, dvec4[] SectionPlanes);
