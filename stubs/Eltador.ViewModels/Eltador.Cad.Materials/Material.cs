// Stand-in for the CAD link library: the material data the renderer hands back to CAD (sent as its
// public properties).
namespace Eltador.Cad.Materials;

public class Material;
