// Stand-in for the renderer API: a model and a node in it, as the renderer numbers them.
namespace Eltador.RendererApi;

public readonly record struct ModelEntityId(uint ModelId, uint NodeId);
