// Stand-in for the renderer API: the kind of entity a pick hit.
namespace Eltador.RendererApi;

public enum EntitySelectionTargetType
{
    Geometry,
}
