// Stand-in for the maker's renderer library: one model instance in the renderer.
namespace Eltador.Renderer;

public record RendererInstanceId(uint ModelId, uint InstanceId);
