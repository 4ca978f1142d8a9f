// Stand-in for the maker's view-model library: a scene entity picked in the renderer.
using Eltador.Renderer;
using Eltador.RendererApi;
using GlmSharp;

namespace Eltador.ViewModels.Renderer;

public class EntitySelectionEventArgs(uint modelId, uint instanceId, EntitySelectionTargetType targetType,
    SelectionStatusChange statusChange, vec3 worldspacePosition) : SelectionEventArgs(statusChange)
{
    public RendererInstanceId? SelectedInstance { get; } = instanceId == 0 ? null : new RendererInstanceId(modelId, instanceId);

    public EntitySelectionTargetType TargetType { get; } = targetType;

    public vec3 WorldspacePosition { get; } = worldspacePosition;
}
